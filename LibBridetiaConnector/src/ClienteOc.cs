/*
 * Builds one customer from name/value pairs keyed by names such as customer_id, firstname and
 * postcode, mapping them onto a smaller set of properties that includes a second address line.
 * customer_id resets all state, and the first and last names are only buffered until company
 * arrives. Both tax_id and custom_field write the same nif field, so the order in which pairs
 * arrive decides the result.
 */
using System;

namespace LibBridetiaConnector
{
    internal class ClienteOc
    {
        private string _cliente;
        /// <summary>
        /// These two buffers have no property; they are read only when company arrives null or
        /// empty.
        /// </summary>
        private string tmp_firstname;
        private string tmp_lastname;
        private string _nome;
        private string _morada;
        private string _morada2;
        private string _localidade;
        private string _codpostal;
        private string _nif;
        private string _telefone;
        private string _telemovel; 
        private string _fax;
        private string _email;
        
        public string codigo { get => _cliente; set => _cliente = value; } 
        public string nome { get => _nome; set => _nome = value; } 
        public string morada { get => _morada; set => _morada = value; } 
        public string morada2 { get => _morada2; set => _morada2 = value; } 
        public string localidade { get => _localidade; set => _localidade = value; } 
        public string codpostal { get => _codpostal; set => _codpostal = value; } 
        public string nif { get => _nif; set => _nif = value; } 
        public string telefone { get => _telefone; set => _telefone = value; } 
        public string telemovel { get => _telemovel; set => _telemovel = value; } 
        public string fax { get => _fax; set => _fax = value; } 
        public string email { get => _email; set => _email = value; } 

        public ClienteOc()
        {
            inicializar();
        }

        private void inicializar()
        {
            _cliente = "";
            _nome = "";
            _morada = "";
            _morada2 = "";
            _localidade = "";
            _codpostal = "";
            _nif = "";
            _telefone = "";
            _telemovel = "";
            _fax = "";
            _email="";
            tmp_firstname = "";
            tmp_lastname = "";

        }
        private string analisaNif(string vValor)
        {
            String vTmp = "";
            string[] vParte;
            // Split keeps empty pieces, so adjacent quotes still count toward the index, e.g. a""x
            // gives the pieces a, an empty piece and x.
            vParte = vValor.Split('"');

            // Both forms take the second quoted piece, e.g. x"k"y"123" gives 123; in the "a:" form
            // the first is the field label. Too few quotes gives "".
            if (vValor.StartsWith("a:", StringComparison.Ordinal)) {

                if (vParte.Length > 3)
                {
                    vTmp = vParte[3];
                }
            }
            else {
                if (vParte.Length > 3)
                {
                    vTmp = vParte[3];
                }
            }

            return vTmp;
            }
        /// <summary>
        /// Unknown keys are ignored and matching is case-sensitive; a later pair for the same key
        /// overwrites the earlier one.
        /// </summary>
        public void setValor(String vCampo, String vValor)
        {
            switch (vCampo)
            {
                case "customer_id":
                    // Starting a new customer clears the previous one, including the buffered
                    // first and last names, so every other pair for this customer must come after
                    // customer_id.
                    inicializar();
                    _cliente = vValor;
                    break;

                case "firstname":
                    tmp_firstname = vValor;
                    break;

                case "lastname":
                    tmp_lastname = vValor;
                    break;

                case "email":
                    this._email = vValor;
                    break;

                case "telephone":
                    this._telefone = vValor;
                    break;

                case "fax":
                    this._fax = vValor;
                    break;
                
                case "company":
                    // With no company, nome is firstname, a space and lastname, e.g. "A" and "B"
                    // give "A B". If neither name has arrived since customer_id, nome becomes a
                    // single space. A non-empty company is used as is and the buffered names are
                    // not used.
                    if (String.IsNullOrEmpty(vValor))
                    {
                        this._nome = tmp_firstname + " " + tmp_lastname;
                    }
                    else { _nome = vValor; }
                    break;

                case "tax_id":
                    // tax_id and custom_field both write nif, and whichever arrives last wins; a
                    // custom_field with too few quotes replaces an earlier tax_id with "".
                    this._nif = vValor;
                    break;

                case "custom_field":
                    this._nif = analisaNif(vValor);
                    break;

                case "address_1":
                    this._morada = vValor;
                    break;

                case "address_2":
                    this._morada2 = vValor;
                    break;

                case "city":
                    this._localidade = vValor;
                    break;

                case "postcode":
                    this._codpostal = vValor;
                    break;
            }
        }
    }
}
