-- Stand-in: the database of the database gestionali (ContoTouch, Gecko, Octopus, OctopusNet, RandomCrm, RistoTouch,
-- Simply, Smart, SfcTicket), programs that can't be had here. It is not their schema: one plain schema that the shared
-- adapter (FatturazioneElettronica/Management/ManagementTypes/DatabaseGestionale.cs) reads for all nine, with a few rows.
-- Load it into the SQLite file that the channel's ConnectionString names (a path, or "Data Source=path"):
--   sqlite3 gestionale.db < stubs/gestionale.sql
-- Dates are yyyy-MM-dd, amounts are in euro.

CREATE TABLE Aziende (Id INTEGER PRIMARY KEY, RagioneSociale TEXT NOT NULL);

-- A configuration of the point of sale (ContoTouch, RistoTouch, SfcTicket pick theirs by Id).
CREATE TABLE Configurazioni (Id INTEGER PRIMARY KEY, Descrizione TEXT NOT NULL);

-- TipoDocumento: the FatturaPA type of a movement that is invoiced (TD01, TD04), NULL for the others.
-- RandomCrm picks its movement types by Id instead.
CREATE TABLE TipiMovimento (Id INTEGER PRIMARY KEY, Descrizione TEXT NOT NULL, TipoDocumento TEXT);

CREATE TABLE Clienti (Id INTEGER PRIMARY KEY, RagioneSociale TEXT, Nome TEXT, Cognome TEXT, PartitaIVA TEXT,
    CodiceFiscale TEXT, Indirizzo TEXT, Cap TEXT, Comune TEXT, Provincia TEXT, IdPaese TEXT NOT NULL DEFAULT 'IT',
    Email TEXT, PEC TEXT, CodiceSDI TEXT, Privato INTEGER NOT NULL DEFAULT 0);

CREATE TABLE Documenti (Id INTEGER PRIMARY KEY, Numero TEXT NOT NULL, Data TEXT NOT NULL,
    IdCliente INTEGER NOT NULL REFERENCES Clienti, IdTipoMovimento INTEGER NOT NULL REFERENCES TipiMovimento,
    IdAzienda INTEGER NOT NULL REFERENCES Aziende, IdConfigurazione INTEGER REFERENCES Configurazioni,
    Totale REAL NOT NULL, Causale TEXT);

-- AliquotaIVA in percent.
CREATE TABLE RigheDocumento (Id INTEGER PRIMARY KEY, IdDocumento INTEGER NOT NULL REFERENCES Documenti,
    Descrizione TEXT NOT NULL, Quantita REAL NOT NULL, UnitaMisura TEXT, PrezzoUnitario REAL NOT NULL, AliquotaIVA REAL NOT NULL);

-- Modalita: the FatturaPA ModalitaPagamento (MP01 contanti, MP05 bonifico, ...).
CREATE TABLE Pagamenti (Id INTEGER PRIMARY KEY, IdDocumento INTEGER NOT NULL REFERENCES Documenti,
    Modalita TEXT NOT NULL, DataScadenza TEXT, Importo REAL NOT NULL, IBAN TEXT);

INSERT INTO Aziende VALUES (1, 'Bar Centrale Srl'), (2, 'Ristorante Al Porto Srl');

INSERT INTO Configurazioni VALUES (1, 'Cassa 1'), (2, 'Cassa 2');

INSERT INTO TipiMovimento VALUES (0, 'Fattura', 'TD01'), (14, 'Nota di credito', 'TD04'),
    (15, 'Fattura accompagnatoria', 'TD01'), (20, 'Documento di trasporto', NULL);

INSERT INTO Clienti (Id, RagioneSociale, Nome, Cognome, PartitaIVA, CodiceFiscale, Indirizzo, Cap, Comune, Provincia, Email, PEC, CodiceSDI, Privato) VALUES
    (1, 'Alfa Forniture Srl', NULL, NULL, '09876543217', '09876543217', 'Via Roma 1', '20121', 'Milano', 'MI', 'info@alfa.example', NULL, 'M5UXCR1', 0),
    (2, NULL, 'Mario', 'Rossi', NULL, 'RSSMRA80A01H501U', 'Via Verdi 5', '00184', 'Roma', 'RM', 'mario.rossi@mail.example', NULL, NULL, 1),
    (3, 'Beta Servizi Snc', NULL, NULL, '12345678903', NULL, 'Corso Italia 10', '10121', 'Torino', 'TO', 'amministrazione@beta.example', 'beta@pec.example', NULL, 0),
    (4, 'Gamma Ristorazione Srl', NULL, NULL, '02468135799', NULL, 'Piazza Duomo 3', '50122', 'Firenze', 'FI', 'gamma@mail.example', NULL, 'KRRH6B9', 0);

INSERT INTO Documenti VALUES
    (1, 'F1/2024', '2024-01-10', 1, 0, 1, 1, 186.10, 'Fornitura gennaio'),
    (2, 'F2/2024', '2024-02-15', 2, 0, 1, 2, 55.00, NULL),
    (3, 'NC1/2024', '2024-02-20', 1, 14, 1, 1, 24.40, 'Reso merce'),
    (4, 'D1/2024', '2024-03-01', 3, 20, 1, 1, 0, NULL),
    (5, 'F3/2024', '2024-03-05', 3, 15, 2, 1, 244.00, NULL),
    (6, 'F4/2024', '2024-04-10', 4, 0, 1, 2, 97.60, NULL);

INSERT INTO RigheDocumento (IdDocumento, Descrizione, Quantita, UnitaMisura, PrezzoUnitario, AliquotaIVA) VALUES
    (1, 'Caffè in grani 1 kg', 2, 'PZ', 15.00, 22),
    (1, 'Manutenzione macchina caffè', 1, NULL, 100.00, 22),
    (1, 'Pasticceria mignon', 10, 'PZ', 2.50, 10),
    (2, 'Pranzo di lavoro', 2, NULL, 25.00, 10),
    (3, 'Reso caffè in grani 1 kg', 1, 'PZ', 20.00, 22),
    (4, 'Tazzine in prestito', 12, 'PZ', 0, 22),
    (5, 'Servizio catering', 1, NULL, 200.00, 22),
    (6, 'Noleggio attrezzature', 1, NULL, 80.00, 22);

INSERT INTO Pagamenti (IdDocumento, Modalita, DataScadenza, Importo, IBAN) VALUES
    (1, 'MP05', '2024-02-10', 93.05, 'IT60X0542811101000000123456'),
    (1, 'MP05', '2024-03-10', 93.05, 'IT60X0542811101000000123456'),
    (2, 'MP01', NULL, 55.00, NULL),
    (3, 'MP05', '2024-03-20', 24.40, 'IT60X0542811101000000123456'),
    (5, 'MP05', '2024-04-05', 244.00, 'IT60X0542811101000000123456'),
    (6, 'MP08', NULL, 97.60, NULL);
