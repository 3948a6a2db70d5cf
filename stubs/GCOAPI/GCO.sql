-- Stand-in data: the sample GCO company database (catalog GCO) for the GCO API stand-in and the
-- export of articles. Holds the codes that the sample profile's defaults name.
CREATE TABLE dbo.Artig (
    CArt VARCHAR(20) NOT NULL PRIMARY KEY,
    Descr VARCHAR(60) NOT NULL,
    PVP1 MONEY NOT NULL DEFAULT 0,
    TaxaIva FLOAT NOT NULL DEFAULT 23,
    TipVal TINYINT NOT NULL DEFAULT 0,
    TemLot TINYINT NOT NULL DEFAULT 0,
    TemLotEnc BIT NOT NULL DEFAULT 0,
    TemLotTab BIT NOT NULL DEFAULT 0,
    CGreV TINYINT NOT NULL DEFAULT 0,
    CGreH TINYINT NOT NULL DEFAULT 0,
    Inact BIT NOT NULL DEFAULT 0,
    DataAlt DATETIME NOT NULL
);
INSERT INTO dbo.Artig (CArt, Descr, PVP1, TaxaIva, TipVal, TemLot, TemLotEnc, TemLotTab, CGreV, CGreH, Inact, DataAlt) VALUES
    ('ART001', 'Caneca de barro', 10.50, 23, 0, 1, 1, 1, 0, 0, 0, '2026-11-01 10:00:00.000'),
    ('ART002', 'Prato raso', 7.25, 23, 0, 0, 0, 0, 0, 0, 0, '2026-11-01 10:05:00.000'),
    ('ART003', 'Taça de sobremesa', 4.90, 23, 0, 0, 0, 0, 0, 0, 1, '2026-11-01 10:10:00.000'),
    ('CAM01', 'Camisola', 19.90, 23, 0, 1, 1, 1, 1, 2, 0, '2026-11-01 10:15:00.000'),
    ('PORTES', 'Portes de envio', 0, 23, 3, 0, 0, 0, 0, 0, 0, '2026-11-01 10:20:00.000');

CREATE TABLE dbo.ArLot (
    CArt VARCHAR(20) NOT NULL,
    CLot VARCHAR(20) NOT NULL,
    Descr VARCHAR(60) NULL,
    Data DATETIME NULL,
    PosV SMALLINT NOT NULL DEFAULT 0,
    PosH SMALLINT NOT NULL DEFAULT 0,
    PRIMARY KEY (CArt, CLot)
);
INSERT INTO dbo.ArLot (CArt, CLot, Descr, Data, PosV, PosH) VALUES ('ART001', 'L2026', 'L2026', '2026-10-01', 0, 0);
