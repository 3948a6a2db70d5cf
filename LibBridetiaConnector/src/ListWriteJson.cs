/*
 * Turns a list of codes into an indented JSON document of the form
 * {"request":[{"codigo":"..."},...]} using Newtonsoft.Json. The list is cleared after a successful
 * write. UltErro and ComDados report what happened on the last call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Text;

namespace LibBridetiaConnector
{
    public class ListWriteJson
 {
     /// <summary>
     /// Owned by the caller; serializeJson empties it after producing output.
     /// </summary>
     List<string> lista;
     string ultErro;
     /// <summary>
     /// Set to true on the first call that writes data, and never reset to false by this class.
     /// </summary>
     bool comDados;
     public string UltErro { get => ultErro; set => ultErro = value; }
     public bool ComDados { get => comDados; set => comDados = value; }
     public List<string> Lista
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
     /// Returns "" when the list is null or empty, or when writing fails. For example, ["  12 ",
     /// null] gives {"request":[{"codigo":"12"},{"codigo":null}]}. Because the list is cleared, a
     /// second call with no new items returns "".
     /// </summary>
     public string serializeJson()
     {
         StringBuilder jsonBuilder = new StringBuilder();
         StringWriter textWriter = new StringWriter(jsonBuilder);
         string result = "";
         JsonWriter _jsonWriter = new JsonTextWriter(textWriter);
         _jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;

         try
         {
             if (lista != null)
             {
                 if (lista.Count > 0)
                 {
                     ComDados = true;
                     _jsonWriter.WriteStartObject();
                     _jsonWriter.WritePropertyName("request");
                     _jsonWriter.WriteStartArray();
                     foreach (string cod in lista)
                     {
                         _jsonWriter.WriteStartObject();
                         _jsonWriter.WritePropertyName("codigo");
                         // Codes are trimmed, and a null entry is written as JSON null instead of
                         // being skipped.
                         string cd = cod?.Trim();
                         if (cd != null)
                         {
                             _jsonWriter.WriteValue(cd);
                         }
                         else _jsonWriter.WriteNull();
                         _jsonWriter.WriteEndObject();
                     }
                     _jsonWriter.WriteEndArray();
                     _jsonWriter.WriteEndObject();
                     result = jsonBuilder.ToString();
                     // Clearing happens only after the text has been captured, so a failure
                     // partway keeps the items for a retry.
                     lista.Clear();
                 }
             }
         }
         catch (Exception e)
         {
             // The error is recorded and result stays "", so callers must check UltErro to tell a
             // failure from an empty list.
             UltErro = e.Message + "-" + e.Source + " : " + e.HResult.ToString() + " :: DataWriteJson.serializeJson";
         }
         return result;
     }

     public ListWriteJson()
     {
         ComDados = false;
         UltErro = "";
     }
    }
}
