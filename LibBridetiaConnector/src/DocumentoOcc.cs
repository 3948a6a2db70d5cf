/*
 * Builds one shop order from column/value pairs. setValor fills the header, setValorLn fills the
 * current product line, setValorLnOpc fills the current option of that line, and setValorCorTam
 * copies that option into a colour or a size slot. The document holds only one linha, one opcao
 * and one cortam at a time, and each is overwritten as the next row is read, so a caller must use
 * a line before starting the next. Resets cascade: "order_id" clears everything,
 * "order_product_id" clears the line with its option and colour/size, and "order_option_id" clears
 * only the option. Several header fields are built from earlier calls, so the order in which
 * columns arrive changes the result.
 */
using System;

namespace LibBridetiaConnector
{
    class DocumentoOcc
    {
        /// <summary>
        /// One product line of the order. setValorLn fills only the text fields; iniLinha zeroes
        /// the double and decimal copies and no setter in this class writes them. Because linha is
        /// a struct stored in a public field, reading doc.linha returns a copy, while doc.linha.x =
        /// value writes through to the document.
        /// </summary>
        public struct linhas
        {          
            string vIdlinha;
            string vcodigoart;
            string vdescricao;
            string vquantidade;
            string vpreco;
            string vtotalln;
            string vimposto;

            double vquantidadeDbl;
            decimal vprecoDec;
            decimal vtotallnDec;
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
            public string totalln
            {
                get
                {
                    return this.vtotalln;
                }
                set
                {
                    this.vtotalln = value;
                }
            }
            public string imposto
            {
                get
                {
                    return this.vimposto;
                }
                set
                {
                    this.vimposto = value;
                }
            }
            public double quantidadeDbl
            {
                get
                {
                    return this.vquantidadeDbl;
                }
                set
                {
                    this.vquantidadeDbl = value;
                }
            }
            public decimal precoDec
            {
                get
                {
                    return this.vprecoDec;
                }
                set
                {
                    this.vprecoDec = value;
                }
            }
            public decimal totallnDec
            {
                get
                {
                    return this.vtotallnDec;
                }
                set
                {
                    this.vtotallnDec =value;
                }
            }
        }
        /// <summary>
        /// The option currently being read for the line. setValorLnOpc fills it, and iniOpcao
        /// resets it to "" or "0" whenever a new order_option_id arrives.
        /// </summary>
        public struct opcoes
        {
            string vIdopcao;
            string vnomeOp;
            string vvalorOp;
            string vIdOpcValor;
            string vIdOpc;
            
            public string IdOpcao
            {
                get
                {
                    return this.vIdopcao;
                }
                set
                {
                    this.vIdopcao = value;
                }
            }
            public string nomeOp
            {
                get
                {
                    return this.vnomeOp;
                }
                set
                {
                    this.vnomeOp = value;
                }
            }

            public string valorOp
            {
                get
                {
                    return this.vvalorOp;
                }
                set
                {
                    this.vvalorOp = value;
                }
            }

            public string IdOpcValor
            {
                get
                {
                    return this.vIdOpcValor;
                }
                set
                {
                    this.vIdOpcValor = value;
                }
            }
            public string IdOpc
            {
                get
                {
                    return this.vIdOpc;
                }
                set
                {
                    this.vIdOpc = value;
                }
            }
        }
        /// <summary>
        /// Colour and size of the current line, copied from opcao by setValorCorTam. Atribuido
        /// records progress: 3 after iniCorTam (nothing assigned), 1 once the colour is set, and 2
        /// once a size is set.
        /// </summary>
        public struct corestam
        {
            string vnomeCor;
            string vvalorCor;
            string vIdCorValor;
            string vIdCor;
            string vnomeTam;
            string vvalorTam; 
            string vIdTamValor;
            string vIdTam;
            byte vAtribuido;

           public string nomeCor
            {
                get
                {
                    return this.vnomeCor;
                }
                set
                {
                    this.vnomeCor = value;
                }
            }
            public string valorCor
            {
                get
                {
                    return this.vvalorCor;
                }
                set
                {
                    this.vvalorCor = value;
                }
            }
            public string IdCorValor
            {
                get
                {
                    return this.vIdCorValor;
                }
                set
                {
                    this.vIdCorValor = value;
                }
            }
            public string IdCor
            {
                get
                {
                    return this.vIdCor;
                }
                set
                {
                    this.vIdCor = value;
                }
            }
            public string nomeTam
            {
                get
                {
                    return this.vnomeTam;
                }
                set
                {
                    this.vnomeTam = value;
                }
            }
            public string valorTam
            {
                get
                {
                    return this.vvalorTam;
                }
                set
                {
                    this.vvalorTam = value;
                }
            }
            public string IdTamValor
            {
                get
                {
                    return this.vIdTamValor;
                }
                set
                {
                    this.vIdTamValor = value;
                }
            }
            public string IdTam
            {
                get
                {
                    return this.vIdTam;
                }
                set
                {
                    this.vIdTam = value;
                }
            }
            public byte Atribuido
            {
                get
                {
                    return this.vAtribuido;
                }
                set
                {
                    this.vAtribuido = value;
                }
            }
        }
        /// <summary>
        /// Single working slots reused for every line and option. Each new order_product_id or
        /// order_option_id overwrites them.
        /// </summary>
        public linhas linha;
        public opcoes opcao;
        public corestam cortam;
        /// <summary>
        /// Header fields, all held as text. setValor stores each value as received, so dates, NIF
        /// and postcodes keep whatever format the source sends.
        /// </summary>
        string vnumdoc;
        string vcliente;
        string vemail;
        string vdatadoc;
        string vnome;
        string vnif;
        string vmorada;
        string vmorada2;
        string vlocalidade;
        string vcodpostal;
        string vobs;

        //na teoria estas variaveis nao sao precisas, mas na pratica sao umteis para podermos dar mais info sobre as moradas (ex: atendimento por email)
        string ventregamone;
        string ventregamor;
        string ventregamor2;
        string ventregaloc;
        string ventregacp;

        /// <summary>
        /// Totals arrive as text through setValor under "total", "Transporte", "ValIVA" and
        /// "ValIliquido". inicializar only zeroes totalDec and totaltransDec, and nothing in this
        /// class derives them from the text totals.
        /// </summary>
        string vtotaliliq;
        string vtotaliva;
        string vtotal;
        string vtotaltrans;
        decimal vtotalDec;
        decimal vtotaltransDec;

        string vpayment_method;
        string vshipping_method;
        string vcomment;

        /// <summary>
        /// Name halves held until the matching payment_company or shipping_company column arrives,
        /// where they are joined into nome or entregamone. inicializar does not clear them, so if a
        /// new order lacks one of these columns, the value from the previous order is reused.
        /// </summary>
        string tmpfirstname;
        string tmplastname;
        string tmpfirstnameEnt;
        string tmplastnameEnt;
        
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
        public string cliente
        {
            get
            {
                return this.vcliente;
            }
            set
            {
                this.vcliente = value;
            }
        }

        public string email
        {
            get
            {
                return this.vemail;
            }
            set
            {
                this.vemail = value;
            }
        }
        
        public string datadoc
        {
            get
            {
                return this.vdatadoc;
            }
            set
            {
                this.vdatadoc = value;
            }
        }
        
        public string nome
        {
            get
            {
                return this.vnome;
            }
            set
            {
                this.vnome = value;
            }
        }
        public string nif
        {
            get
            {
                return this.vnif;
            }
            set
            {
                this.vnif = value;
            }
        }
        public string morada
        {
            get
            {
                return this.vmorada;
            }
            set
            {
                this.vmorada = value;
            }
        }
        public string morada2
        {
            get
            {
                return this.vmorada2;
            }
            set
            {
                this.vmorada2 = value;
            }
        }
        public string localidade
        {
            get
            {
                return this.vlocalidade;
            }
            set
            {
                this.vlocalidade = value;
            }
        }
        public string codpostal
        {
            get
            {
                return this.vcodpostal;
            }
            set
            {
                this.vcodpostal = value;
            }
        }
        public string obs
        {
            get
            {
                return this.vobs;
            }
            set
            {
                this.vobs = value;
            }
        }
        
        public string entregamone
        {
            get
            {
                return this.ventregamone;
            }
            set
            {
                this.ventregamone = value;
            }
        }
        public string entregamor
        {
            get
            {
                return this.ventregamor;
            }
            set
            {
                this.ventregamor = value;
            }
        }
        public string entregamor2
        {
            get
            {
                return this.ventregamor2;
            }
            set
            {
                this.ventregamor2 = value;
            }
        }
        public string entregaloc
        {
            get
            {
                return this.ventregaloc;
            }
            set
            {
                this.ventregaloc = value;
            }
        }
        public string entregacp
        {
            get
            {
                return this.ventregacp;
            }
            set
            {
                this.ventregacp = value;
            }
        }
        
        public string totaliliq
        {
            get
            {
                return this.vtotaliliq;
            }
            set
            {
                this.vtotaliliq = value;
            }
        }
        public string totaliva
        {
            get
            {
                return this.vtotaliva;
            }
            set
            {
                this.vtotaliva = value;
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
        public string totaltrans
        {
            get
            {
                return this.vtotaltrans;
            }
            set
            {
                this.vtotaltrans = value;
            }
        }

        public decimal totalDec
        {
            get
            {
                return this.vtotalDec;
            }
            set
            {
                this.vtotalDec = value;
            }
        }
        public decimal totaltransDec
        {
            get
            {
                return this.vtotaltransDec;
            }
            set
            {
                this.vtotaltransDec = value;
            }
        }
        public string payment_method 
        {
            get
            {
                return this.vpayment_method;
            }
            set
            {
                this.vpayment_method = value;
            }
        }
        public string shipping_method
        {
            get
            {
                return this.vshipping_method;
            }
            set
            {
                this.vshipping_method = value;
            }
        }
        public string comment
        {
            get
            {
                return this.vcomment;
            }
            set
            {
                this.vcomment = value;
            }
        }

        public DocumentoOcc()
        {
            inicializar();      
        }
        /// <summary>
        /// Resets the header to its defaults: "0000-000" as the postcode of both addresses and "0"
        /// text for every total. It then clears the line, the option and the colour/size state
        /// through iniLinha.
        /// </summary>
        void inicializar()
        {
            numdoc = "";
            cliente = "";
            email = "";
            datadoc = "";

            nome = "";
            nif = "";
            morada = "";
            morada2 = "";
            localidade = "";
            codpostal = "0000-000";
            obs = "";
            entregamone = "";
            entregamor = "";
            entregamor2 = "";
            entregaloc = "";
            entregacp = "0000-000";
            totaliliq = "0";
            totaliva = "0";
            total = "0";
            totaltrans = "0";

            payment_method = "";
            shipping_method = "";
            comment = "";

            totalDec = 0;
            totaltransDec = 0;

            iniLinha();
        }
        /// <summary>
        /// Clears the current line and, through iniOpcao and iniCorTam, the option and colour/size
        /// state tied to it, so a new line never inherits the previous line's colour or size.
        /// </summary>
        void iniLinha()
        {
            linha.Idlinha = "0";
            linha.codigoart = "";
            linha.descricao = "";
            linha.preco = "0";
            linha.quantidade = "0";
            linha.totalln = "0";
            linha.imposto = "0";
            linha.quantidadeDbl = 0;
            linha.precoDec = 0;
            linha.totallnDec = 0;
            iniOpcao();
            iniCorTam();
        }
        void iniOpcao()
        {
            opcao.IdOpcao = "0";
            opcao.nomeOp = "";
            opcao.valorOp = "";
            opcao.IdOpcValor = "0";
            opcao.IdOpc = "0";
        }
        /// <summary>
        /// IdCorValor "0" together with Atribuido 3 marks that no colour is assigned yet.
        /// setValorCorTam tests IdCorValor to decide whether the next option is a colour or a size.
        /// </summary>
        void iniCorTam()
        {
            cortam.nomeCor =  "";
            cortam.valorCor = "";
            cortam.IdCorValor = "0";
            cortam.IdCor = "0";
            cortam.nomeTam = "";
            cortam.valorTam = "";
            cortam.IdTamValor = "0";
            cortam.IdTam = "0";
            cortam.Atribuido = 3;
        }
        /// <summary>
        /// Pulls one quoted value out of a serialized custom field: what lies between the third
        /// and fourth double quote, after the field label in the "a:" form. Too few quotes returns
        /// "". A null vValor throws on Split.
        /// </summary>
        string analisaNif(string vValor)
        {
            string vStrTmp = "";
            string[] partes = vValor.Split('"');
            if (vValor.StartsWith("a:", StringComparison.Ordinal))
            { //exemplo a:2:{i:0;s:4:"Nif:";i:1;s:9:"213131231";}
                // Tracing the first example below: splitting on '"' gives a:2:{i:0;s:4:, Nif:,
                // ;i:1;s:9:, 213131231 and ;}, so index 3 holds 213131231.
                if (partes.Length > 3) { vStrTmp = partes[3]; }
            }
            else
            {//exemplo 13;a:1:{i:0;a:4:{s:4:"name";s:4:"Nif:";s:11:"custom_field";s:3:"130";s:5:"value";s:9:"213131231";s:4:"type";s:4:"text";}}
                if (partes.Length > 3) { vStrTmp = partes[3]; }
            }
            return vStrTmp;
        }
        /// <summary>
        /// Routes one header column to its field by exact name, ignoring unknown names. "order_id"
        /// must come first for each order, because it calls inicializar and so wipes every header,
        /// line and option value set before it.
        /// </summary>
        public void setValor(string vCampo, string vValor)
        {
            switch (vCampo)
            {
                case "order_id": inicializar(); numdoc = vValor; break;
                case "date_added": datadoc = vValor; break;
                case "customer_id": cliente = vValor; break;
                case "email": email = vValor; break;
                case "payment_firstname": tmpfirstname = vValor; break;
                case "payment_lastname": tmplastname = vValor; break;
                // nome depends on payment_firstname and payment_lastname having arrived earlier.
                // With an empty company and halves "X" and "Y", nome becomes "X Y". A half that
                // was never set joins as empty, so only "Y" yields " Y".
                case "payment_company":
                    if (String.IsNullOrEmpty(vValor))
                        { nome = tmpfirstname + " " + tmplastname; }else{ nome = vValor; }
                    break;
                // payment_tax_id and payment_custom_field both write nif, so whichever of the two
                // arrives last decides the value.
                case "payment_tax_id": nif = vValor; break;
                case "payment_custom_field": nif = analisaNif(vValor); break;
                case "payment_address_1": morada = vValor; break;
                case "payment_address_2": morada2 = vValor; break;
                case "payment_city": localidade = vValor; break;
                case "payment_postcode": codpostal = vValor; break;
                // payment_method replaces obs instead of appending to it, so it must arrive before
                // shipping_method and comment or their text is lost. For example, "Card", then
                // "Post", then comment "Fragile" give obs "Mét. Pag:Card Forma entrega:Post
                // Notas:Fragile".
                case "payment_method": obs = "Mét. Pag:" + vValor; payment_method = vValor; break;
                case "shipping_firstname": tmpfirstnameEnt = vValor; break;
                case "shipping_lastname": tmplastnameEnt = vValor; break;
                case "shipping_company": 
                    if (String.IsNullOrEmpty(vValor))
                        {entregamone = tmpfirstnameEnt + " " + tmplastnameEnt; } else { entregamone = vValor; }
                    break;
                case "shipping_address_1": entregamor = vValor; break;
                case "shipping_address_2": entregamor2 = vValor; break;
                case "shipping_city": entregaloc = vValor; break;
                case "shipping_postcode": entregacp = vValor; break;
                case "shipping_method": obs = obs + " Forma entrega:" + vValor; shipping_method = vValor; break;               
                // Without braces the if guards only the obs append. comment is stored on every
                // call, even for an empty or null value.
                case "comment": if (!String.IsNullOrEmpty(vValor))  obs = obs + " Notas:" + vValor; comment = vValor; break;
                case "total": total = vValor; break;
                // Totals are stored as received text; nothing here parses or checks them.
                case "Transporte": totaltrans = vValor; break;
                case "ValIVA": totaliva = vValor;break;
                case "ValIliquido": totaliliq = vValor;break;

            }
        }
        
        /// <summary>
        /// Same pattern for the current product line. "order_product_id" calls iniLinha first, so
        /// it must be the first column of each line, and it also clears that line's option and
        /// colour/size. Any other name, header names included, is ignored.
        /// </summary>
        public void setValorLn(string vCampo, string vValor)
        {
            switch (vCampo)
            {
                case "order_product_id": iniLinha(); linha.Idlinha = vValor; break;             
                case "model": linha.codigoart = vValor; break;
                case "name": linha.descricao = vValor; break;
                case "quantity": linha.quantidade = vValor;break;
                case "price": linha.preco = vValor; break;
                case "totalln": linha.totalln = vValor; break;
                case "tax": linha.imposto = vValor; break;
            }
        }
        /// <summary>
        /// "order_option_id" resets only opcao and leaves cortam intact, so a colour taken from the
        /// first option survives while the second option is read. The option's name is matched
        /// under "nameopc".
        /// </summary>
        public void setValorLnOpc(string vCampo, string vValor)
        {
            switch (vCampo)
            {
                case "order_option_id": iniOpcao(); opcao.IdOpcao = vValor; break;
                case "nameopc": opcao.nomeOp = vValor; break;
                case "value": opcao.valorOp = vValor; break;
                case "option_value_id": opcao.IdOpcValor = vValor; break;
                case "option_id": opcao.IdOpc = vValor; break; 
            }
        }
        
        /// <summary>
        /// Call this once after each option has been read. The first call on a line, while
        /// IdCorValor is still "0", treats the option as the colour. Every later call treats it as
        /// the size and overwrites any earlier size. If the option's own IdOpcValor is "0", the
        /// colour slot still reads "0" afterwards, and the next option is again taken as a colour.
        /// </summary>
        public void setValorCorTam()
        {
            if (cortam.IdCorValor.Equals("0"))
            {
                cortam.nomeCor = opcao.nomeOp;
                cortam.valorCor = opcao.valorOp;
                cortam.IdCorValor = opcao.IdOpcValor;
                cortam.IdCor = opcao.IdOpc;
                cortam.Atribuido = 1;
            }
            else
            {
                int vnumtmp = 0;
                // A value that does not parse leaves vnumtmp at 0, so IdTamValor becomes "-5000".
                // A value of "5012" gives "12".
                Int32.TryParse(opcao.IdOpcValor, out vnumtmp);
                int vnumtmp2 = vnumtmp - 5000;
                //ex: 5008-5000=8, 5028-5000=28
                cortam.nomeTam = opcao.nomeOp;
                cortam.valorTam = opcao.valorOp;
                cortam.IdTamValor =vnumtmp2.ToString();
                cortam.IdTam = opcao.IdOpc;
                cortam.Atribuido = 2;
            }
        }
    }
}
