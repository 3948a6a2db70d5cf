/*
 * Holds one customer record as strings and fills it field by field from name/value pairs through
 * setValor, whose keys are the lowercase names of the properties. Sending "codigo" resets every
 * field to its default before storing the code. A caller feeding a stream of records must
 * therefore send codigo first for each record and the other fields after it, since pairs sent
 * before codigo are wiped. The properties read and write the same backing fields directly,
 * bypassing both the reset and the empty-value filtering in setValor.
 */
using System;

namespace LibBridetiaConnector
{
    public class Cliente
    {
        /// <summary>
        /// Backs the codigo property, so the field name and the property name differ here.
        /// </summary>
        private string _cliente;
        private string _nome;
        private string _morada;
        private string _localidade;
        private string _codpostal;
        private string _nif;
        private string _telefone;
        private string _telemovel; 
        private string _fax;
        private string _email;
        private string _url;
        private string _plafond;
        private string _desconto;
        private string _precoc;
        private string _vendedor;
        private string _condpag;
        private string _modoexp;
        private string _zona;
        private string _tipo;
        
        public string codigo { get => _cliente; set => _cliente = value; } 
        public string nome { get => _nome; set => _nome = value; } 
        public string morada { get => _morada; set => _morada = value; } 
        public string localidade { get => _localidade; set => _localidade = value; } 
        public string codpostal { get => _codpostal; set => _codpostal = value; } 
        public string nif { get => _nif; set => _nif = value; } 
        public string telefone { get => _telefone; set => _telefone = value; } 
        public string telemovel { get => _telemovel; set => _telemovel = value; } 
        public string fax { get => _fax; set => _fax = value; } 
        public string email { get => _email; set => _email = value; } 
        public string url { get => _url; set => _url = value; } 
        public string plafond { get => _plafond; set => _plafond = value; } 
        public string desconto { get => _desconto; set => _desconto = value; } 
        public string precoc { get => _precoc; set => _precoc = value; } 
        public string vendedor { get => _vendedor; set => _vendedor = value; } 
        public string condpag { get => _condpag; set => _condpag = value; } 
        public string modoexp { get => _modoexp; set => _modoexp = value; } 
        public string zona { get => _zona; set => _zona = value; } 
        public string tipo { get => _tipo; set => _tipo = value; } 

        public Cliente()
        {
            inicializar();
        }

        /// <summary>
        /// Sets every field to "" except plafond, desconto and tipo, which start at "0". It runs
        /// from the constructor and again each time setValor receives codigo.
        /// </summary>
        private void inicializar()
        {
            _cliente = "";
            _nome = "";
            _morada = "";
            _localidade = "";
            _codpostal = "";
            _nif = "";
            _telefone = "";
            _telemovel = "";
            _fax = "";
            _email = "";
            _url = "";
            _plafond = "0";
            _desconto = "0";
            _precoc = "";
            _vendedor = "";
            _condpag = "";
            _modoexp = "";
            _zona = "";
            _tipo = "0";

        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, so "Nome" or any key not listed falls through
        /// and changes nothing. The fields from nome to url take the value as given, null or ""
        /// included. The fields from plafond onward change only on a non-empty value and otherwise
        /// keep what they had, e.g. plafond "" right after a reset leaves "0".
        /// </summary>
        public void setValor(String vCampo, String vValor)
        {
            switch (vCampo)
            {
                // Resetting here makes codigo the record boundary: a second codigo clears the
                // previous customer's name, address and other values before they can carry over
                // into the next one.
                case "codigo":
                    inicializar();
                    this._cliente = vValor;
                    break;

                case "nome":
                    this._nome = vValor;
                    break;

                case "morada":
                    this._morada = vValor;
                    break;

                case "localidade":
                    this._localidade = vValor;
                    break;

                case "codpostal":
                    this._codpostal = vValor;
                    break;

                case "nif":
                    this._nif = vValor;
                    break;

                case "telefone":
                    this._telefone = vValor;
                    break;

                case "telemovel":
                    this._telemovel = vValor;
                    break;

                case "fax":
                    this._fax = vValor;
                    break;

                case "email":
                    this._email = vValor;
                    break;

                case "url":
                    this._url = vValor;
                    break;

                case "plafond":
                    // A null or empty value is ignored so the default "0" survives; the same guard
                    // applies to each case from here to the end of the switch.
                    if (!String.IsNullOrEmpty(vValor)) 
                        this._plafond = vValor;
                    break;

                case "desconto":
                    if (!String.IsNullOrEmpty(vValor))
                        this._desconto = vValor;
                    break;

                case "precoc":
                    if (!String.IsNullOrEmpty(vValor))
                        this._precoc = vValor;
                    break;

                case "vendedor":
                    if (!String.IsNullOrEmpty(vValor))
                        this._vendedor = vValor;
                    break;

                case "condpag":
                    if (!String.IsNullOrEmpty(vValor))
                        this._condpag = vValor;
                    break;

                case "modoexp":
                    if (!String.IsNullOrEmpty(vValor))
                        this._modoexp = vValor;
                    break;

                case "zona":
                    if (!String.IsNullOrEmpty(vValor))
                        this._zona = vValor;
                    break;

                case "tipo":
                    if (!String.IsNullOrEmpty(vValor))
                        this._tipo = vValor;
                    break;

            }  
        }
    }
}
