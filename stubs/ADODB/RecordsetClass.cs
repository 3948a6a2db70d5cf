// Stand-in for the ADO library (ADODB): a client-side recordset that reads all rows at Open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ADODB
{
	public class RecordsetClass : Recordset
	{
		private readonly List<object[]> linhas = new List<object[]>();
		private readonly List<string> nomes = new List<string>();
		private int posicao;

		public CursorLocationEnum CursorLocation { get; set; }

		public bool EOF
		{
			get { return posicao >= linhas.Count; }
		}

		public Fields Fields
		{
			get
			{
				if (EOF)
					throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
				return new FieldsClass(nomes, linhas[posicao]);
			}
		}

		/// <summary>
		/// This stub ignores CursorType, LockType, Options and CursorLocation, always runs Source
		/// as SQL text and copies every row into memory at once; in ADO these arguments choose the
		/// cursor, the locking and how Source is read.
		/// </summary>
		public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
		{
			linhas.Clear();
			nomes.Clear();
			posicao = 0;
			using (var cmd = new SqlCommand((string)Source, ((ConnectionClass)ActiveConnection).Ligacao))
			using (var leitor = cmd.ExecuteReader())
			{
				for (int i = 0; i < leitor.FieldCount; i++)
					nomes.Add(leitor.GetName(i));
				while (leitor.Read())
				{
					var valores = new object[leitor.FieldCount];
					leitor.GetValues(valores);
					linhas.Add(valores);
				}
			}
		}

		public void Close()
		{
			linhas.Clear();
			posicao = 0;
		}
	}

	public class FieldsClass : Fields
	{
		private readonly List<string> nomes;
		private readonly object[] valores;

		internal FieldsClass(List<string> vNomes, object[] vValores)
		{
			nomes = vNomes;
			valores = vValores;
		}

		public Field this[object Index]
		{
			get
			{
				int i = Index is string ? nomes.FindIndex(n => n.Equals((string)Index, StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(Index);
				if (i < 0 || i >= valores.Length)
					throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
				return new FieldClass(valores, i);
			}
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < valores.Length; i++)
				yield return new FieldClass(valores, i);
		}
	}

	public class FieldClass : Field
	{
		private readonly object[] valores;
		private readonly int indice;

		internal FieldClass(object[] vValores, int vIndice)
		{
			valores = vValores;
			indice = vIndice;
		}

		public dynamic Value
		{
			get { return valores[indice]; }
			set { valores[indice] = value; }
		}
	}
}
