/*
 * Writes a string list as XML through IXmlSerializable. Under the "request" root, each entry
 * becomes a row element holding one column element with the trimmed text. Reading XML and schema
 * lookup are not supported and throw. The list is emptied after every write, and problems go to
 * UltErro instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LibBridetiaConnector
{
    [XmlRoot("request")]
    public class SerializableList : IXmlSerializable
    {
        List<string> lista;
        string ultErro;
        string rowName;
        string unnamedColumnName;
        bool comDados;
        public string UltErro { get => ultErro; set => ultErro = value; }
        public bool ComDados { get => comDados; set => comDados = value; }

        /// <summary>
        /// The setter strips spaces so that the value stays usable as an XML element name. A null
        /// value throws.
        /// </summary>
        public string UnnamedColumnName
        {
            get
            {
                return unnamedColumnName;
            }
            set
            {
                unnamedColumnName = value.Replace(" ", "");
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
                rowName = value.Replace(" ", "");
            }
        }

        public  List<string> Lista
        {
            get
            {
                return lista;
            }

            set
            {
                lista = value;
            }
        }

        /// <summary>
        /// Throws on every call, so this type can be serialized but not deserialized.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception("Metodo não implementado - GetSchema :: SerializableList");
        }

        void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            throw new Exception("Metodo não implementado - ReadXml :: SerializableList");
        }

        /// <summary>
        /// With the default names, an entry " 12 " is written as
        /// &lt;item&gt;&lt;codigo&gt;12&lt;/codigo&gt;&lt;/item&gt;. A null entry becomes an empty
        /// codigo element.
        /// </summary>
        void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                if (lista != null)
                {
                    if (lista.Count > 0)
                    {
                        ComDados = true;
                        foreach (string cod in lista)
                        {
                            writer.WriteStartElement(RowName, "");
                            writer.WriteStartElement(UnnamedColumnName);
                            string cd = cod?.Trim();
                            if (cd != null)
                            {
                                writer.WriteString(cd);
                            }
                            else
                                writer.WriteString("");
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                    }
                    // The list is cleared even when it was already empty. A null list sets UltErro
                    // instead.
                    lista.Clear();
                }
                else
                {
                    UltErro = "Erro ao atribuir o objeto Lista :: SerializableList";
                }
            }
            catch (Exception e)
            {
                // Exceptions are stored here rather than thrown, so the XML output may stop
                // partway with only UltErro to show it.
                UltErro = e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: IXmlSerializable.WriteXml";
            }
        }

        /// <summary>
        /// Sets default names of item for rows and codigo for the value element.
        /// </summary>
        public SerializableList()
        {
            UltErro = "";
            RowName = "item";
            UnnamedColumnName = "codigo";
            ComDados = false;
        }
    }

}
