-- Base de dados de configuração do BridetiaConnector (versão 1.0.3): tabelas e procedimentos.
CREATE TABLE dbo.TabVersao (
    Versao VARCHAR(10) NOT NULL
);
INSERT INTO dbo.TabVersao (Versao) VALUES ('1.0.3');

CREATE TABLE dbo.TabConfig (
    Perfil VARCHAR(20) NOT NULL PRIMARY KEY,
    TipoERP VARCHAR(20) NOT NULL,
    TipoBD VARCHAR(30) NULL,
    BaseDados VARCHAR(100) NULL,
    Servidor VARCHAR(100) NULL,
    Utilizador VARCHAR(50) NULL,
    Chave VARCHAR(50) NULL,
    PastaBD VARCHAR(255) NULL,
    DominioWeb VARCHAR(255) NULL,
    ServicoWeb VARCHAR(100) NULL,
    WsSerguro BIT NULL,
    WsTimeOut INT NULL,
    AnalisaResp BIT NULL,
    EnviaAck BIT NULL,
    PastaDriverErp VARCHAR(255) NULL,
    TempoSincro INT NULL,
    EmpresaAPI VARCHAR(50) NULL,
    AnoAPI VARCHAR(4) NULL,
    UserAPI VARCHAR(50) NULL,
    ChaveAPI VARCHAR(50) NULL,
    PastaLogAPI VARCHAR(255) NULL,
    ClienteFinal BIT NULL,
    ClienteNumSeq BIT NULL,
    Ativo BIT NOT NULL DEFAULT 0
);

CREATE TABLE dbo.TabLicenca (
    Codigo VARCHAR(20) NOT NULL,
    Empresa VARCHAR(100) NULL,
    Mail VARCHAR(100) NULL,
    ChaveApi VARCHAR(100) NULL,
    Chave VARCHAR(100) NULL,
    NifP VARCHAR(20) NULL,
    EmpresaP VARCHAR(100) NULL,
    MailP VARCHAR(100) NULL,
    Contacto VARCHAR(50) NULL
);

CREATE TABLE dbo.TabTipoBd (
    Codigo VARCHAR(30) NOT NULL PRIMARY KEY,
    FormatoData VARCHAR(30) NULL,
    DataIni VARCHAR(5) NULL,
    DataFim VARCHAR(5) NULL,
    Texto VARCHAR(5) NULL,
    FuncData VARCHAR(30) NULL,
    FuncDataTs VARCHAR(30) NULL
);

CREATE TABLE dbo.TabClasses (
    Codigo VARCHAR(30) NOT NULL PRIMARY KEY,
    Grupo VARCHAR(20) NULL,
    ImpExp TINYINT NOT NULL,
    Comando VARCHAR(10) NULL,
    FormatEnvio VARCHAR(10) NULL,
    FormatResposta VARCHAR(10) NULL,
    Metodo VARCHAR(50) NULL,
    OrdemExe INT NOT NULL DEFAULT 0
);

CREATE TABLE dbo.TabClassesERP (
    Codigo VARCHAR(30) NOT NULL,
    Erp VARCHAR(20) NOT NULL,
    Inativo BIT NOT NULL DEFAULT 0
);

CREATE TABLE dbo.TabConsultas (
    Erp VARCHAR(20) NOT NULL,
    Classe VARCHAR(30) NOT NULL,
    NumCons INT NOT NULL,
    SqlFrom VARCHAR(1000) NULL,
    SqlWhere VARCHAR(1000) NULL,
    SqlGroup VARCHAR(500) NULL,
    SqlHaving VARCHAR(500) NULL,
    SqlOrder VARCHAR(500) NULL,
    UltSincro DATETIME NULL,
    PagNum INT NULL,
    PagOrder VARCHAR(200) NULL,
    PagContagem VARCHAR(200) NULL,
    UltSincroInt BIGINT NULL,
    DataTimeS BIT NULL,
    CampoTimeStamp VARCHAR(100) NULL,
    ApagaTab BIT NOT NULL DEFAULT 0,
    Inativo BIT NOT NULL DEFAULT 0
);

CREATE TABLE dbo.TabConsultaCampos (
    Erp VARCHAR(20) NOT NULL,
    Classe VARCHAR(30) NOT NULL,
    NumCons INT NOT NULL,
    Ordem INT NOT NULL,
    Coluna VARCHAR(100) NULL,
    Campo VARCHAR(200) NULL
);

CREATE TABLE dbo.TabParametros (
    Perfil VARCHAR(20) NOT NULL,
    Erp VARCHAR(20) NOT NULL,
    Codigo VARCHAR(30) NOT NULL,
    ValorTxt VARCHAR(255) NULL,
    Lista BIT NOT NULL DEFAULT 0,
    Texto BIT NOT NULL DEFAULT 0
);

CREATE TABLE dbo.TabWsParametros (
    Perfil VARCHAR(20) NOT NULL,
    Erp VARCHAR(20) NOT NULL,
    Classe VARCHAR(30) NOT NULL,
    Codigo VARCHAR(30) NOT NULL,
    Valor VARCHAR(255) NULL
);

CREATE TABLE dbo.TabErpCampos (
    Perfil VARCHAR(20) NOT NULL,
    Erp VARCHAR(20) NOT NULL,
    Codigo VARCHAR(50) NOT NULL,
    ValorTxt VARCHAR(255) NULL
);

CREATE TABLE dbo.TabProcesso (
    IDProc BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Descricao VARCHAR(40) NULL,
    Perfil VARCHAR(20) NULL,
    Data DATETIME NULL
);

CREATE TABLE dbo.TabLog (
    IDreg BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IDProc BIGINT NULL,
    Data DATETIME NULL,
    Perfil VARCHAR(20) NULL,
    ImpExp TINYINT NOT NULL,
    Classe VARCHAR(30) NULL,
    Metodo VARCHAR(50) NULL,
    WsResposta INT NOT NULL DEFAULT 0,
    WsFicheiro VARCHAR(500) NULL,
    Status BIT NOT NULL DEFAULT 0,
    ErroDriver BIT NOT NULL DEFAULT 0,
    Verificado BIT NOT NULL DEFAULT 0,
    NumPag INT NOT NULL DEFAULT 0,
    NumCons INT NOT NULL DEFAULT 0
);
GO
CREATE PROCEDURE dbo.SPInsProcesso @PrDescr VARCHAR(40), @PrPerfil VARCHAR(20), @PrID BIGINT OUTPUT
AS
BEGIN
    INSERT INTO dbo.TabProcesso (Descricao, Perfil, Data) VALUES (@PrDescr, @PrPerfil, GETDATE());
    SET @PrID = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE dbo.SPUpdDataSincro @PrErp VARCHAR(20), @PrClasse VARCHAR(30), @PrUltSincro DATETIME, @PrUltSincroInt BIGINT
AS
BEGIN
    UPDATE dbo.TabConsultas SET UltSincro = @PrUltSincro, UltSincroInt = @PrUltSincroInt WHERE (Erp = @PrErp) AND (Classe = @PrClasse);
END
GO
