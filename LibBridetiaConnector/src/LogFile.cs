/*
 * Writes text lines to a file that is created lazily on the first Escrever. The file goes in a
 * folder made from Config.PathLocal, Perfil and an optional sub-area. FecharFich can stamp the
 * close time and, in manual mode, open the file with the shell. After a close, the next write
 * creates a new, newly named file.
 */
using System;
using System.IO;

namespace LibBridetiaConnector
{
    public class LogFile
    {
        public string Processo { get => processo; set => processo = value; }
        string vExtensao;
        string vSubPasta;
        string CaminhoFich;
        string processo;

        public string Perfil { get => perfil; set => perfil = value; }
        bool vAberto;
        /// <summary>
        /// When true, both the first line at creation and the last line at close hold the current
        /// time and the Processo value.
        /// </summary>
        bool IniData;
        protected bool Manual { get => manual; set => manual = value; }
        public string OperId { get => operId; set => operId = value; }

        System.IO.StreamWriter vfile;
        string perfil;
        string operId;
        bool manual;

        /// <summary>
        /// The folder path is formed by plain concatenation. PathLocal must therefore already end
        /// with a separator for Perfil to become a subfolder. Returns false when the folder can't
        /// be created.
        /// </summary>
        public bool PastaExiste()
        {
            string path = Config.PathLocal ;
            if (string.IsNullOrEmpty(vSubPasta))
            {
                path = path + Perfil;
            }
            else
            {
                path = path +  Perfil + "\\" + vSubPasta;
            }
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return  true;
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// Yields Perfil + OperId + "_" + yyyyMMdd-HHmmss, followed by "_" + Processo or by a
        /// random name, then "." and the extension. Dots are stripped from everything after the
        /// first underscore, so a Processo of "a.b" becomes "ab".
        /// </summary>
        private string NomeFile()
        {
            string result = "";
            DateTime dt = DateTime.Now;
            if (string.IsNullOrEmpty(Processo))
            {
                result = dt.ToString("yyyyMMdd-HHmmss") + System.IO.Path.GetRandomFileName();
            }
            else
            {
                result = dt.ToString("yyyyMMdd-HHmmss") + "_" + Processo;
            }
            result = result.Replace(".", "");
            return Perfil + OperId+"_"+result + "." + vExtensao;
        }

        /// <summary>
        /// Builds the same folder path as PastaExiste. Opening a StreamWriter on it overwrites any
        /// existing file with that name. Failures return false and leave the log closed.
        /// </summary>
        public bool CriarFich()
        {
            if (!PastaExiste()) return false;
            try
            {
                string path = Config.PathLocal;
                if (string.IsNullOrEmpty(vSubPasta))
                {
                    path = path  + Perfil;
                }
                else
                {
                    path = path  +  Perfil + "\\" + vSubPasta;
                }
                path = System.IO.Path.Combine(path, NomeFile());
                vfile = new System.IO.StreamWriter(path);
                vAberto = true;
                CaminhoFich = path;
                if (IniData)
                    vfile.WriteLine(DateTime.Now.ToString()+" [P="+Processo+"]");
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Opens the file on first use. If that fails, the line is dropped without any error
        /// reaching the caller.
        /// </summary>
        public void Escrever(string vTexto)
        {
            if (!vAberto)
            {
                if (!CriarFich()) return;
            }
            try
            {
                vfile.WriteLine(vTexto);
            }
            catch (Exception)
            {
                
            }
        }

        public  void AbreFicheiro(string vFile)
        {
            System.Diagnostics.Process P = new System.Diagnostics.Process();
            try
            {
                P.StartInfo.UseShellExecute = true;
                P.StartInfo.FileName = vFile;
                P.StartInfo.CreateNoWindow = true;
                P.Start();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Does nothing when no file is open. Manual mode opens the closed file with its associated
        /// program through the shell.
        /// </summary>
        public void FecharFich()
        {
            if (!vAberto)
                return;
            try
            {
                if (IniData )
                vfile.WriteLine(DateTime.Now.ToString() + " [P=" + Processo + "]");
                vfile.Flush();
                vfile.Close();
                vAberto = false;
                if ( Manual )
                {
                    AbreFicheiro(CaminhoFich);
                }
            }
            catch (Exception)
            {
            }
        }

        public LogFile(string vExt,bool vManual, bool vIniData)
        {
            vExtensao = vExt;
            vAberto = false;
            CaminhoFich = "";
            vSubPasta = "";
            Manual = vManual;
            IniData = vIniData;
            Processo = "";
            OperId = "";
        }

        /// <summary>
        /// vArea adds a subfolder under the profile folder for this log.
        /// </summary>
        public LogFile(string vExt, bool vManual, bool vIniData, string vArea)
        {
            vExtensao = vExt;
            vAberto = false;
            CaminhoFich = "";
            vSubPasta = vArea;
            Manual = vManual;
            IniData = vIniData;
            Processo = "";
            OperId = "";
        }
    }
}
