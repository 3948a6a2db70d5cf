/*
 * Writes the rows of an OleDbDataReader as XML for XmlSerializer. The root is tabela, each row
 * becomes a RowName element, and each column becomes a child element holding its value as text.
 * The caller sets SqlReader first. WriteXml reads it forward once, then closes and disposes it, so
 * a reader serves only one serialization. Errors are stored in UltErro instead of thrown, and
 * ComDados shows whether rows were found.
 */
using System;
using System.Data.OleDb;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LibBridetiaConnector
{
	/// <summary>
	/// Serializa um OleDbDataReader em XML
	/// </summary>
	[XmlRoot("tabela")]
	public class SerializableDataReader : IXmlSerializable
	{
		/// <summary>
		/// By default, rows are named item and nameless columns semnome.
		/// </summary>
		public SerializableDataReader()
		{
			UltErro = "";
			RowName = "item";
			UnnamedColumnName = "semnome";
			ComDados = false;
		}


		private OleDbDataReader sqlReader;
		private string rowName;
		private string unnamedColumnName;

		#region Utility

		/// <summary>
		/// Stays empty until WriteXml records a failure; a later successful call does not clear it.
		/// </summary>
		private string _UltErro;

		public string UltErro
		{
			get { return _UltErro; }
			set { _UltErro = value; }
		}

		/// <summary>
		/// Only WriteXml sets this, and only to true, when the reader has at least one row.
		/// </summary>
		private bool _ComDados;

		public bool ComDados
		{
			get { return _ComDados; }
			set { _ComDados = value; }
		}

		#endregion


		public string UnnamedColumnName
		{
			get
			{
				return unnamedColumnName;
			}
			set
			{
				// Spaces are stripped because XML element names cannot hold them: "sem nome"
				// becomes "semnome".
				this.unnamedColumnName = value.Replace(" ", "");
			}
		}

		public string RowName
		{
			get
			{
				return rowName;
			}
			set
			{
				this.rowName = value.Replace(" ", "");
			}
		}

		public OleDbDataReader SqlReader
		{
			get
			{
				return sqlReader;
			}
			set
			{
				sqlReader = value;
			}
		}

		XmlSchema IXmlSerializable.GetSchema()
		{
			throw new Exception("Metodo não implementado - GetSchema :: SerializableDataReader");
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			throw new Exception("Metodo não implementado - ReadXml :: SerializableDataReader");
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			String row;

			try
			{
				// With no reader, nothing is written inside the root and only UltErro is set.
				if (sqlReader != null)
				{
					if (sqlReader.HasRows)
					{
						this.ComDados = true;

						while (sqlReader.Read())
						{
							writer.WriteStartElement(RowName, "");

							for (int x = 0; x < sqlReader.FieldCount; x++)
							{
								String columnName = sqlReader.GetName(x);

								// Columns without a name, such as unaliased expressions, use
								// UnnamedColumnName. A character not allowed in an XML name, such
								// as a space, is written encoded ("preco venda" gives
								// preco_x0020_venda).
								if (columnName != "") writer.WriteStartElement(XmlConvert.EncodeLocalName(columnName));
								else writer.WriteStartElement(UnnamedColumnName);

								// A database NULL comes back as DBNull, whose ToString is empty,
								// so the element is written empty and skips the type formatting.
								row = sqlReader.GetValue(x).ToString();

								if (row != null)
								{
									// Whitespace-only values also end up as empty elements.
									row = row.Trim();

									if (!row.Equals(""))
									{
										String colType = sqlReader.GetFieldType(x).FullName;

										if (colType.Equals("System.Double")) 
										{
											// Gives a dot decimal separator whatever the culture:
											// "3,5" becomes "3.5".
											row = row.Replace(",",".");
										}
										else if (colType.Equals("System.Currency"))
										{
											row = row.Replace(",", ".");
										}
										else if (colType.Equals("System.Date") )
										{
											row = String.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(x));
										}
										else if (colType.Equals("System.DateTime") )
										{
											// Only year, month and day are kept; the time of day
											// is dropped.
											row = string.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(x));
										}
										else if (colType.Equals("System.DateTime2"))
                                        {
											row = string.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(x));
										}
										else if (colType.Equals("System.Time"))
										{
											row = string.Format("{0:yyyy-MM-dd}", sqlReader.GetDateTime(x));
										}
										else if (colType.Equals("System.Decimal"))
										{
											row = row.Replace(",", ".");
										}
										else if (colType.Equals("System.Boolean"))
										{
											 // True is written as 1, false as 0.
											 if ( sqlReader.GetBoolean(x) )   row = "1";  else row = "0";
										}
									}

									writer.WriteString(row);
								}
								else writer.WriteString("");

							writer.WriteEndElement();

							}
							writer.WriteEndElement();
						}
						// The reader is spent after the last Read, so it is released here.
						sqlReader.Close();
						sqlReader.Dispose();
					}
					else
					{
						sqlReader.Close();
						sqlReader.Dispose();
					}
				}
				else
				{
					UltErro = "Erro ao atribuir o SqlDataReader :: SerializableDataReader";
				}
			}
			catch (Exception ex)
			{
				// The exception is not rethrown, so callers must check UltErro to learn that
				// output stopped partway.
				UltErro = ex.Message + "-" + ex.Source + " : " + ex.HResult + " :: IXmlSerializable.WriteXml";
				if (sqlReader != null) sqlReader.Close();
			}
		}

	}
}
