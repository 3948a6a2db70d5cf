-- Configuração de exemplo: um perfil GCO ativo que aponta para os stand-ins desta máquina
-- (SQL Server em 127.0.0.1,51433, catálogo GCO; loja em http://127.0.0.1:58080/). Sem licença.
INSERT INTO dbo.TabConfig (Perfil, TipoERP, TipoBD, BaseDados, Servidor, Utilizador, Chave, PastaBD, DominioWeb, ServicoWeb,
    WsSerguro, WsTimeOut, AnalisaResp, EnviaAck, PastaDriverErp, TempoSincro, EmpresaAPI, AnoAPI, UserAPI, ChaveAPI, PastaLogAPI,
    ClienteFinal, ClienteNumSeq, Ativo)
VALUES ('LOJA', 'Gestexper_Gco', 'SQL', 'GCO', '127.0.0.1,51433', 'sa', '', '', 'http://127.0.0.1:58080/', 'chave-loja',
    0, 30, 1, 0, '', 70000, 'GCO', '2026', 'sa', '', '', 0, 0, 1);

INSERT INTO dbo.TabTipoBd (Codigo, FormatoData, DataIni, DataFim, Texto, FuncData, FuncDataTs)
VALUES ('SQL', 'yyyy-MM-dd HH:mm:ss', '''', '''', '''', 'GETDATE()', '0');
INSERT INTO dbo.TabTipoBd (Codigo, FormatoData, DataIni, DataFim, Texto, FuncData, FuncDataTs)
VALUES ('Microsoft Access', 'yyyy-MM-dd HH:mm:ss', '''', '''', '''', 'Now()', '0');

INSERT INTO dbo.TabClasses (Codigo, Grupo, ImpExp, Comando, FormatEnvio, FormatResposta, Metodo, OrdemExe)
VALUES ('artigos', 'ART', 1, '', 'JSON', 'JSON', 'artigos', 1);
INSERT INTO dbo.TabClasses (Codigo, Grupo, ImpExp, Comando, FormatEnvio, FormatResposta, Metodo, OrdemExe)
VALUES ('clientesNovos', 'LOJA', 2, 'GET', 'XML', 'XML', 'clientesNovos', 2);
INSERT INTO dbo.TabClasses (Codigo, Grupo, ImpExp, Comando, FormatEnvio, FormatResposta, Metodo, OrdemExe)
VALUES ('Encomenda', 'LOJA', 2, 'GET', 'XML', 'XML', 'encomendas', 3);
INSERT INTO dbo.TabClassesERP (Codigo, Erp, Inativo) VALUES ('artigos', 'Gestexper_Gco', 0);
INSERT INTO dbo.TabClassesERP (Codigo, Erp, Inativo) VALUES ('clientesNovos', 'Gestexper_Gco', 0);
INSERT INTO dbo.TabClassesERP (Codigo, Erp, Inativo) VALUES ('Encomenda', 'Gestexper_Gco', 0);

INSERT INTO dbo.TabWsParametros (Perfil, Erp, Classe, Codigo, Valor) VALUES ('LOJA', 'Gestexper_Gco', 'clientesNovos', 'id', '0');
INSERT INTO dbo.TabWsParametros (Perfil, Erp, Classe, Codigo, Valor) VALUES ('LOJA', 'Gestexper_Gco', 'Encomenda', 'id', '0');

-- Exportação de artigos (catálogo GCO): alterados desde a última sincronização, por código.
INSERT INTO dbo.TabConsultas (Erp, Classe, NumCons, SqlFrom, SqlWhere, SqlGroup, SqlHaving, SqlOrder, UltSincro, PagNum, PagOrder,
    PagContagem, UltSincroInt, DataTimeS, CampoTimeStamp, ApagaTab, Inativo)
VALUES ('Gestexper_Gco', 'artigos', 1, 'FROM Artig', 'WHERE (DataAlt > <DTSINC>)', '', '', 'ORDER BY CArt', NULL, 0, 'codigo',
    '', NULL, 0, '', 0, 0);
INSERT INTO dbo.TabConsultaCampos (Erp, Classe, NumCons, Ordem, Coluna, Campo) VALUES ('Gestexper_Gco', 'artigos', 1, 1, 'codigo', 'CArt');
INSERT INTO dbo.TabConsultaCampos (Erp, Classe, NumCons, Ordem, Coluna, Campo) VALUES ('Gestexper_Gco', 'artigos', 1, 2, 'descricao', 'Descr');
INSERT INTO dbo.TabConsultaCampos (Erp, Classe, NumCons, Ordem, Coluna, Campo) VALUES ('Gestexper_Gco', 'artigos', 1, 3, 'preco', 'PVP1');
INSERT INTO dbo.TabConsultaCampos (Erp, Classe, NumCons, Ordem, Coluna, Campo) VALUES ('Gestexper_Gco', 'artigos', 1, 4, 'iva', 'TaxaIva');
INSERT INTO dbo.TabConsultaCampos (Erp, Classe, NumCons, Ordem, Coluna, Campo) VALUES ('Gestexper_Gco', 'artigos', 1, 5, 'inativo', 'Inact');
INSERT INTO dbo.TabConsultaCampos (Erp, Classe, NumCons, Ordem, Coluna, Campo) VALUES ('Gestexper_Gco', 'artigos', 1, 6, 'alterado', 'DataAlt');

-- Valores por defeito do GCO (TabErpCampos), códigos que existem no catálogo GCO de exemplo.
INSERT INTO dbo.TabErpCampos (Perfil, Erp, Codigo, ValorTxt) VALUES
    ('LOJA', 'Gestexper_Gco', 'CAct', '01'), ('LOJA', 'Gestexper_Gco', 'CArea', 'NAC'), ('LOJA', 'Gestexper_Gco', 'CClas', 'WEB'),
    ('LOJA', 'Gestexper_Gco', 'CConc', '1312'), ('LOJA', 'Gestexper_Gco', 'CPag', 'PP'), ('LOJA', 'Gestexper_Gco', 'CDelg', '1'),
    ('LOJA', 'Gestexper_Gco', 'CGrpC', 'WEB'), ('LOJA', 'Gestexper_Gco', 'CIdi', 'PT'), ('LOJA', 'Gestexper_Gco', 'CMExp', 'CTT'),
    ('LOJA', 'Gestexper_Gco', 'CMoe', 'EUR'), ('LOJA', 'Gestexper_Gco', 'CZona', '1'), ('LOJA', 'Gestexper_Gco', 'CPre', '1'),
    ('LOJA', 'Gestexper_Gco', 'CVen', '01'), ('LOJA', 'Gestexper_Gco', 'TpLanc', 'ENC'), ('LOJA', 'Gestexper_Gco', 'Serie', 'W'),
    ('LOJA', 'Gestexper_Gco', 'FConsFinal', '9999'), ('LOJA', 'Gestexper_Gco', 'ValIVA', 'S'), ('LOJA', 'Gestexper_Gco', 'EncCZona', '1'),
    ('LOJA', 'Gestexper_Gco', 'Arm', '1'), ('LOJA', 'Gestexper_Gco', 'CodIseAT', 'M07'), ('LOJA', 'Gestexper_Gco', 'EncCativaStk', 'N'),
    ('LOJA', 'Gestexper_Gco', 'Portes', 'PORTES'), ('LOJA', 'Gestexper_Gco', 'DefFichaCli', 'N');
