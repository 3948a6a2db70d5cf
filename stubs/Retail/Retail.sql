-- Stand-in data: the Retail ERP's database (catalog RETAIL), the Customer table that RetailOc reads, with one customer.
CREATE TABLE Customer (CustomerID VARCHAR(20) NOT NULL PRIMARY KEY, FederalTaxID VARCHAR(20) NULL, EmailAddress VARCHAR(100) NULL, SalesmanID VARCHAR(10) NULL, PaymentID VARCHAR(10) NULL, CarrierID VARCHAR(10) NULL);
INSERT INTO Customer (CustomerID, FederalTaxID, EmailAddress, SalesmanID, PaymentID, CarrierID) VALUES ('C900', '501234560', 'geral@costa.pt', 'V9', 'P9', 'T9');
