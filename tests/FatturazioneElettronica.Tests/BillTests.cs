/*
 * Checks the program's Bill editor model on a four-row invoice: two rows at 22%, one at 7.3% and
 * one exempt under nature N2. The tests read the VAT summaries and totals that Bill derives, then
 * the same figures after a row is deleted, and then after the invoice is written with Generatore
 * and read back with Lettore.
 */
using System;
using System.IO;
using System.Linq;
using PrileLix.FatturazioneElettronica.Common.Enums;
using PrileLix.FatturazioneElettronica.GeneratoreXML;
using PrileLix.ObbeRex.BillGenerator;
using Xunit;
using static PrileLix.FatturazioneElettronica.Common.Fattura;

namespace FatturazioneElettronica.Tests
{
    /// <summary>The program's own Bill (src/BillGenerator/Bill.cs, compiled in as a link).</summary>
    public class BillTests
    {
        /// <summary>
        /// Quantity is one, so the unit price and the row total are both the given amount.
        /// </summary>
        private static RigaFattura Riga(int index, decimal totale, decimal iva, NaturaEnum? natura = null)
            => new RigaFattura { Index = index, Descrizione = "Articolo " + index, Quantita = 1, UnitaMisura = "pz", PrezzoUnitario = totale, TotalePrezzo = totale, PrecentualeIVA = iva, Natura = natura };

        private static Bill Documento()
        {
            var bill = new Bill { TipoDocumento = TipoDocumentoEnum.TD01_Fattura, EsigibilitaIVA = EsigibilitaIVAEnum.I, Data = new DateTime(2025, 3, 1), Numero = "7", Divisa = "EUR",
                Mittente = new MittenteFattura { RagioneSociale = "Bar Centrale Snc", PartitaIVA = "02345678904", Indirizzo = "Via Po 1", Cap = "10100", Comune = "Torino", Provincia = "TO" },
                Destinatario = new DestinatarioFattura { RagioneSociale = "Rossi Srl", PartitaIVA = "01234567897", Indirizzo = "Via Roma 1", Cap = "56100", Comune = "Pisa", Provincia = "PI", CodiceDestinatarioSDI = "ABC1234" } };
            bill.AddRow(Riga(1, 100, 22));
            bill.AddRow(Riga(2, 12.34m, 22));
            bill.AddRow(Riga(3, 50, 7.3m));
            bill.AddRow(Riga(4, 20, 0, NaturaEnum.N2));
            return bill;
        }

        [Fact]
        public void RiepiloghiIvaPerAliquotaENatura()
        {
            var bill = Documento();
            // Sorted by rate, highest first: 22, 7.3, then 0 for the N2 row.
            var iva = bill.ListaIva.OrderByDescending(x => x.IvaPercentuale).ToList();
            Assert.Equal(3, iva.Count);
            // 100 + 12.34 = 112.34 at 22% gives 24.7148, which rounds to 24.71. The 7.3% group
            // gives 50 × 0.073 = 3.65. The N2 row has no tax and no esigibilità. Totals: 182.34
            // taxable, 28.36 tax, 210.70 for the document.
            Assert.Equal((112.34m, 24.71m, (EsigibilitaIVAEnum?)EsigibilitaIVAEnum.I), (iva[0].Imponibile, iva[0].Imposta, iva[0].EsigibilitaIVA));
            Assert.Equal((50m, 3.65m), (iva[1].Imponibile, iva[1].Imposta));
            Assert.Equal((20m, 0m, (NaturaEnum?)NaturaEnum.N2, (EsigibilitaIVAEnum?)null), (iva[2].Imponibile, iva[2].Imposta, iva[2].Natura, iva[2].EsigibilitaIVA));
            Assert.Equal((182.34m, 28.36m, 210.70m), (bill.Imponibile, bill.Imposta, bill.TotaleDocumento));
        }

        [Fact]
        public void TotaliDopoEliminazione()
        {
            var bill = Documento();
            // Removing the only 7.3% row drops its summary entirely, and the totals fall by 50 and
            // 3.65, to 132.34, 24.71 and 157.05.
            bill.DeleteRow(bill.ListaRighe.Single(x => x.Index == 3));
            Assert.DoesNotContain(bill.ListaIva, x => x.IvaPercentuale == 7.3m);
            Assert.Equal((132.34m, 24.71m, 157.05m), (bill.Imponibile, bill.Imposta, bill.TotaleDocumento));
        }

        [Fact]
        public void FatturaScrittaERiletta()
        {
            var cartella = Directory.CreateTempSubdirectory("bill").FullName;
            var bill = Documento();
            // Split payment (S) is set after the rows are added, and RefreshData is called so the
            // summaries pick up the change before the file is written.
            bill.EsigibilitaIVA = EsigibilitaIVAEnum.S;
            bill.RefreshData();
            var file = Generatore.XMLv1_2(bill.Fattura, cartella, "00007");
            var letta = Lettore.DaFile(file);
            // Regenerating from the invoice that was read back must give byte-identical XML.
            Assert.Equal(File.ReadAllBytes(file), Generatore.XMLv1_2(letta));
            Directory.Delete(cartella, true);
            Assert.Equal((4, 3, 210.70m, "7"), (letta.ListaRighe.Count, letta.ListaIva.Count, letta.TotaleDocumento, letta.Numero));
            // S is expected on the two taxed summaries only; the N2 summary keeps null.
            Assert.Equal(new EsigibilitaIVAEnum?[] { EsigibilitaIVAEnum.S, EsigibilitaIVAEnum.S, null }, letta.ListaIva.OrderByDescending(x => x.IvaPercentuale).Select(x => x.EsigibilitaIVA));
            // the invoice opened again in the editor keeps its split payment
            Assert.Equal(new EsigibilitaIVAEnum?[] { EsigibilitaIVAEnum.S, EsigibilitaIVAEnum.S, null }, new Bill(letta).ListaIva.OrderByDescending(x => x.IvaPercentuale).Select(x => x.EsigibilitaIVA));
        }
    }
}
