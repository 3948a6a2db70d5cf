/*
 * Holds one order line as plain strings. setValor fills it one column at a time by mapping
 * incoming column names onto its properties. Each row starts with "order_product_id", which resets
 * every field to its default before storing the line id, so the columns that follow land on a
 * fresh record. Unknown column names are ignored. Numeric values are kept as text and never parsed
 * here.
 */
namespace LibBridetiaConnector
{
    class DocumentoOcLn
    {
        /// <summary>
        /// Backing fields for the string properties below. Neither inicializar nor setValor sets
        /// tipodoc or serie, so they stay null unless a caller assigns them directly.
        /// </summary>
        string vIdlinha;
        string vtipodoc;
        string vnumdoc; //campo order_id na base de dados
        string vserie;
        string vcodigoart;
        string vdescricao;
        string vquantidade;
        string vpreco;
        string vtotal;
        string vcor;
        string vtamanho;

        public string Idlinha
        {
            get
            {
                return this.vIdlinha;
            }
            set
            {
                this.vIdlinha = value;
            }
        }
        public string tipodoc
        {
            get
            {
                return this.vtipodoc;
            }
            set
            {
                this.vtipodoc = value;
            }
        }
        public string numdoc
        {
            get
            {
                return this.vnumdoc;
            }
            set
            {
                this.vnumdoc = value;
            }
        }
        public string serie
        {
            get
            {
                return this.vserie;
            }
            set
            {
                this.vserie = value;
            }
        }
        public string codigoart
        {
            get
            {
                return this.vcodigoart;
            }
            set
            {
                this.vcodigoart = value;
            }
        }
        
        public string descricao
        {
            get
            {
                return this.vdescricao;
            }
            set
            {
                this.vdescricao = value;
            }
        }

        public string quantidade
        {
            get
            {
                return this.vquantidade;
            }
            set
            {
                this.vquantidade = value;
            }
        }

        public string preco
        {
            get
            {
                return this.vpreco;
            }
            set
            {
                this.vpreco = value;
            }
        }
        public string total
        {
            get
            {
                return this.vtotal;
            }
            set
            {
                this.vtotal = value;
            }
        }
        public string cor
        {
            get
            {
                return this.vcor;
            }
            set
            {
                this.vcor = value;
            }
        }
        public string tamanho
        {
            get
            {
                return this.vtamanho;
            }
            set
            {
                this.vtamanho = value;
            }
        }
        public DocumentoOcLn()
        {
            inicializar();
        }
        /// <summary>
        /// Restores the defaults: text fields become "", numeric ones become "0" as text, and
        /// Idlinha becomes "1". A line read without an order_product_id column therefore still
        /// reports id "1".
        /// </summary>
        private void inicializar()
        {          
            Idlinha = "1";
            numdoc = "";
            codigoart = "";
            descricao = "";
            quantidade = "0";
            preco = "0";
            total = "0";
            cor = "";
            tamanho = "";
        }

        /// <summary>
        /// Matches vCampo by exact, case-sensitive text, and a name with no case leaves the object
        /// unchanged. vValor is stored as given, null included.
        /// </summary>
        public void setValor(string vCampo, string vValor)
        {
            switch (vCampo)
            {
                // This reset makes column order matter. Any field set before order_product_id in
                // the same row is wiped, so the id must be the first column read for each line.
                case "order_product_id": inicializar(); Idlinha = vValor; break;
                case "order_id": numdoc = vValor; break;
                case "model": codigoart = vValor; break;
                case "name": descricao = vValor; break;
                case "quantity": quantidade = vValor; break;
                case "price": preco = vValor; break;
                case "total": total = vValor; break;
                case "cor": cor = vValor; break;
                case "tamanho": tamanho = vValor; break;
            }
        }
    }
}
