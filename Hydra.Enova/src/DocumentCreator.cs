/*
 * Builds a trade document in Enova from a lined document, with its lines, links to parent
 * documents, native features, payments and cash report entries. It returns a Result that carries
 * errors and warnings and, on success, the new document's ID in Data. Create loads the environment
 * and hands off to CreateInternal, which opens one session and one transaction, resolves the
 * definition, store and contractor, and then calls CreateLine for each line. CreateLine in turn
 * uses SetQuantity, AddLots and IsLotSet, and payments go through CreateEspReport. The work is
 * committed and saved only at the end of CreateInternal, and failed lookups return early, skipping
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Handel.Dostawy;
using Soneta.Kasa;
using Soneta.Towary;
using Soneta.Types;
using Worm;

namespace Hydra.Enova
{
    public static class DocumentCreator
    {
        /// <summary>
        /// Utwórz dokument w Enovie
        /// </summary>
        /// <param name="buffered">Czy dokument ma pozostać w buforze</param>
        public static Result Create<TDoc, TLine>(LinedDocument<TDoc, TLine> document, bool buffered = false) where TDoc : LinedDocument<TDoc, TLine>, new()
                                                                                                              where TLine : DocumentLine<TDoc, TLine>, new()
        {
            Result result = new Result();

            try
            {
                // The environment is loaded first because CreateInternal opens its session through
                // EnovaLoader.
                EnovaLoader.Load();

                CreateInternal(document, result, buffered);
            }
            catch (Exception ex)
            {
                // A deadlock is rethrown unchanged, while any other exception becomes an error on
                // the returned Result.
                if (ex is DeadLockSqlException) throw;
                result.AddError(ex);
            }

            return result;
        }

        private static Result CreateInternal<TDoc, TLine>(LinedDocument<TDoc, TLine> document, Result result, bool buffered = false)
            where TDoc : LinedDocument<TDoc, TLine>, new()
            where TLine : DocumentLine<TDoc, TLine>, new()
        {
            // Data stays 0 on every early return and becomes the new document's ID only at the
            // end.
            result.Data = 0;

            DokumentHandlowy enovaDoc;

            using (Session session = EnovaLoader.CreateSession())
            {
                // One transaction covers all changes below, and an early return leaves it
                // uncommitted.
                using (ITransaction t = session.Logout(true))
                {
                    // Inicjalizacja modułów i obiektów potrzebnych do stworzenia dokumentu Enovy
                    HandelModule modHandel = HandelModule.GetInstance(session);
                    MagazynyModule modMagazyny = MagazynyModule.GetInstance(session);
                    CRMModule modCRM = CRMModule.GetInstance(session);

                    enovaDoc = new DokumentHandlowy();

                    // The definition and the store must both resolve before the document row is
                    // added to DokHandlowe, so a missing one aborts before anything is added.
                    DefDokHandlowego definicjaDok = modHandel.DefDokHandlowych[document.DocumentDefId];
                    if (definicjaDok == null)
                        return result.AddError("Nieznaleziona definicja dokumentu");
                    enovaDoc.Definicja = definicjaDok;

                    Magazyn magazyn = modMagazyny.Magazyny[document.StoreId];
                    if (magazyn == null)
                        return result.AddError("Nieznaleziony magazyn");
                    enovaDoc.Magazyn = magazyn;

                    modHandel.DokHandlowe.AddRow(enovaDoc);

                    enovaDoc.Opis = document.Description;

                    // DateTime.MinValue means no date was given, and the document's own value is
                    // left untouched.
                    if (document.Date != DateTime.MinValue)
                        enovaDoc.Data = document.Date;

                    if (document.OperationDate != DateTime.MinValue)
                        enovaDoc.DataOperacji = document.OperationDate;

                    // Shift documents take a target store instead of a contractor. A null StoreTo
                    // is allowed and leaves MagazynDo unset, but an unknown StoreTo ID is an
                    // error.
                    if (IsShiftDocument(document))
                    {
                        if (document.StoreTo != null)
                        {
                            Magazyn magazynDo = modMagazyny.Magazyny[document.StoreTo.Id];
                            if (magazynDo != null)
                                enovaDoc.MagazynDo = magazynDo;
                            else
                                return result.AddError("Nieznaleziony magazyn MM");
                        }
                    }
                    else
                    {
                        // A ContractorId of 0 means no contractor, and any other ID must resolve.
                        if (document.ContractorId != 0)
                        {
                            Kontrahent kontrahent = modCRM.Kontrahenci[document.ContractorId];
                            if (kontrahent == null)
                                return result.AddError("Nieznaleziony kontrahent");
                            enovaDoc.Kontrahent = kontrahent;
                        }
                    }

                    // Wczytywanie powiązań dokumentów
                    foreach (var rel in document.ChildRelations.Where(rel => rel.ParentId != Worm.DbObject.ZeroId))
                    {
                        // Relations whose ParentId equals ZeroId are skipped. For each remaining
                        // relation, its definition links the parent to the new document and copies
                        // dates. When the definition transfers the contractor and this is not a
                        // shift document, the parent's contractor replaces any contractor set
                        // above.
                        DefRelacjiHandlowej defRelacji = modHandel.DefRelHandlowych[rel.DefinitionId];
                        DokumentHandlowy parentDoc = modHandel.DokHandlowe[rel.ParentId];
                        defRelacji.UtwórzRelacje(parentDoc, enovaDoc);
                        defRelacji.KopiujDaty(parentDoc, enovaDoc);
                        if (defRelacji.Zachowanie.Kontrahent != SposobPrzenoszeniaKontrahenta.Nieprzenoszony && !IsShiftDocument(document))
                        {
                            enovaDoc.Kontrahent = parentDoc.Kontrahent;
                            // The subject kind is copied only when the new document has contractor
                            // data after the assignment.
                            if(enovaDoc.DaneKontrahenta != null)
                                enovaDoc.DaneKontrahenta.RodzajPodmiotu = parentDoc.DaneKontrahenta.RodzajPodmiotu;
                        } 
                        // The store resolved from StoreId is set again after each relation, so the
                        // document keeps the requested store.
                        enovaDoc.Magazyn = magazyn;
                    }

                    // Wczytywanie pozycji dokumentu
                    foreach (TLine line in document.Lines)
                    {
                        // Each line's Result is appended so its errors reach the caller, but they
                        // do not stop the document from being committed.
                        result.Append(CreateLine(document, line, enovaDoc, session));
                    }

                    // Zapisywanie istniejących natywnie cech w enovie (z merga HYDRA-512 - szablony - import InsERT GT z XL)
                    foreach (EnovaFeature f in document.NativeFeatures.Where(f => f.Value != null))
                        enovaDoc.Features[f.Name] = f.Value;

                    // Pending session events are run before the payment section reads
                    // enovaDoc.Platnosci.
                    session.Events.Invoke();

                    // Płatności
                    var doc = document as CommercialDocument<TDoc, TLine>;
                    // Only commercial documents with at least one payment reach this section.
                    if (doc != null && doc.Payments.Any())
                    {
                        KasaModule modKasa = KasaModule.GetInstance(session);
                        // Only the first existing payment is read. Example: there are payments of
                        // 100 with method 1 and 50 with method 2, and the existing payment uses
                        // method 1. Its amount becomes 100, and the loop below adds one new
                        // payment of 50.
                        var enovaExistingPayment = (Naleznosc)enovaDoc.Platnosci.GetNext();
                        IEnumerable<Payment> paymentsMatched = Enumerable.Empty<Payment>();
                        if (enovaExistingPayment != null)
                        {
                            //There is only one payment in enova
                            paymentsMatched = doc.Payments.Where(p => p.MethodId == enovaExistingPayment.SposobZaplaty.ID);
                            // Every payment sharing the existing payment's method is summed into
                            // it, and if none match the amount becomes 0.
                            enovaExistingPayment.Kwota = paymentsMatched.Sum(p => p.Value);
                            //We setup the new payment als existing
                            if (paymentsMatched.Any() && paymentsMatched.First().Evidence != null
                                && enovaExistingPayment.EwidencjaSP.Typ == TypEwidencjiSP.Kasa)
                            {
                                CreateEspReport(paymentsMatched.First(), enovaDoc, enovaExistingPayment, modKasa, result);
                            }
                        }

                        //We add the new payments
                        foreach (Payment payment in
                            doc.Payments
                                .Except(paymentsMatched, Worm.DbObject<Payment>.ReferenceEqualityComparer))
                        {
                            // Payments are excluded by reference, so only the exact matched
                            // objects are skipped. With no existing payment, every payment is
                            // added here.
                            var plt = new Naleznosc(enovaDoc);

                            modKasa.Platnosci.AddRow(plt);

                            // A currency is attached only when one is given.
                            plt.Kwota = !string.IsNullOrEmpty(payment.Currency) ? new DoubleCy(payment.Value, payment.Currency) : new DoubleCy(payment.Value);
                            plt.SposobZaplaty = modKasa.SposobyZaplaty[payment.MethodId];
                            // The term only moves later; an earlier payment term keeps the current
                            // Termin.
                            if (payment.Term.Date > plt.Termin)
                                plt.Termin = payment.Term.Date;

                            // A cash report is attempted only when the payment names an evidence
                            // and the current register is of type Kasa.
                            if (payment.Evidence != null && plt.EwidencjaSP.Typ == TypEwidencjiSP.Kasa)
                            {
                                CreateEspReport(payment, enovaDoc, plt, modKasa, result);
                            }
                        }
                    }

                    // The state is set after lines and payments are in place. When buffered is set
                    // the document stays in the buffer instead of being approved.
                    enovaDoc.Stan = buffered ? StanDokumentuHandlowego.Bufor : StanDokumentuHandlowego.Zatwierdzony;

                    // The printer code is applied only for fiscal definitions and only when a code
                    // is given.
                    if (enovaDoc.Definicja.Fiskalizowany && !string.IsNullOrEmpty(document.PrinterCode))
                        enovaDoc.SetSymbolKasy(document.PrinterCode);

                    // If the session holds a reservation for this document, its Poprawiajacy link
                    // is cleared before the commit.
                    DokumentHandlowy rezerwacja = enovaDoc.RezerwacjaWSesji;
                    if (rezerwacja != null)
                        rezerwacja.Poprawiajacy = null;

                    t.Commit();
                }

                // Saving happens only after the commit and outside the transaction.
                session.Save();
            }

            // The ID is read after the session has been disposed.
            result.Data = enovaDoc.ID;

            return result;
        }

        /// <summary>
        /// Adds one line to enovaDoc in the shared session and returns its own Result. An unknown
        /// article ends the method with an error before any line is added.
        /// </summary>
        private static Result CreateLine<TDoc, TLine>(LinedDocument<TDoc, TLine> document, TLine line, DokumentHandlowy enovaDoc, Session session) where TDoc : LinedDocument<TDoc, TLine>, new()
                                                                                                                                                    where TLine : DocumentLine<TDoc, TLine>, new()
        {
            Result result = new Result();


            HandelModule modHandel = HandelModule.GetInstance(session);

            Towar enovaTowar = TowaryModule.GetInstance(session).Towary[line.ArticleId];
            if (enovaTowar == null)
                return result.AddError("Nieznaleziony towar");

            // Utworzenie pozycji dokumentu i dodanie jej do dokumentu
            PozycjaDokHandlowego enovaDocLine = new PozycjaDokHandlowego(enovaDoc);

            modHandel.PozycjeDokHan.AddRow(enovaDocLine);

            // Only relations that carry line mappings are used here. The mapping is taken by
            // parent ID from the line's own ChildRelations when it has any. Otherwise it is taken
            // by position, pairing this line's index in enovaDoc.Pozycje with the same index in
            // rel.Lines.
            foreach (var rel in document.ChildRelations.Where(rel => rel.ParentId != Worm.DbObject.ZeroId && rel.Lines.Any()))
            {
                // relDok is the last parent relation to this parent, created earlier in
                // CreateInternal.
                RelacjaHandlowa relDok = enovaDoc.NadrzedneRelacje.LastOrDefault(rh => rh.Nadrzedny.ID == rel.ParentId);
                DokumentHandlowy parentDoc = modHandel.DokHandlowe[rel.ParentId];
                DocumentRelationLine rLine;
                if (line.ChildRelations.Any())
                {
                    rLine = line.ChildRelations.FirstOrDefault(rl => rl.ParentId == rel.ParentId);
                }
                else
                {
                    // Example: the third line added has index 2, and rel.Lines holds 2 entries, so
                    // 1 < 2 and this relation is skipped for that line.
                    int lineNr = enovaDoc.Pozycje.ToList().IndexOf(enovaDocLine);
                    if ((rel.Lines.Count - 1) < lineNr)
                        continue;
                    rLine = rel.Lines[lineNr];
                }


                if (rLine == null)
                    continue;

                // Parent lines are matched on Ident equal to ParentLineNr, and no match leaves the
                // line unlinked.
                PozycjaDokHandlowego parentDocLine = parentDoc.Pozycje.FirstOrDefault(p => p.Ident == rLine.ParentLineNr);
                if (parentDocLine != null)
                {
                    // The copy from the parent comes first, so the article, quantity, discount and
                    // features set below override whatever it produced.
                    enovaDocLine.KopiujZ(parentDocLine);

                    PozycjaRelacjiHandlowej posRelDok = new PozycjaRelacjiHandlowej(relDok, parentDocLine, enovaDocLine, false);
                    modHandel.PozRelHandlowej.AddRow(posRelDok);
                    // The relation position takes the quantity present at this point, before
                    // SetQuantity sets the line's own quantity.
                    posRelDok.Ustaw(enovaDocLine.Ilosc, false);
                }
            }

            enovaDocLine.Towar = enovaTowar;

            SetQuantity<TDoc, TLine>(line, enovaDocLine);
            enovaDocLine.Rabat = new Percent(line.DiscountPercent);

            foreach (EnovaFeature f in line.NativeFeatures.Where(f => f.Value != null))
                enovaDocLine.Features[f.Name] = f.Value;

            //add relation group and qty as StoreDocumentLine
            //no better way now                      
            var storeDocumentLine = line as StoreDocumentLine;

            //Add only if there is anything to add
            if (storeDocumentLine != null)
            {
                // Lots are assigned only when there is a single LotId or a non-empty LotsQty list.
                if (storeDocumentLine.LotsQty.Any() || storeDocumentLine.LotId > Worm.DbObject.ZeroId)
                    AddLots<TDoc, TLine>(line, enovaDoc, storeDocumentLine, enovaDocLine);

                //relable LotGroup
                var grp = storeDocumentLine.LotGroup;
                //rozchód
                bool isSale = IsShiftDocument(document) || enovaDoc.KierunekMagazynu == KierunekMagazynu.Rozchodowy;
                if (grp != null)
                {
                    // For outgoing documents the group is looked up by shortcut and article first,
                    // falling back to the first group with that shortcut. When neither exists, no
                    // group relation is added.
                    if (isSale)
                    {
                        //There is problem in Enova, if you hode the same lot in mutiple goods and assign date on the docummet level
                        //they wan't be calculated, I resolve this by picking lot only in suited for the goods                        
                        var g = modHandel.Magazyny
                                         .GrupyDostaw
                                         .WgNumer[grp.Shortcut, enovaTowar] 
                                    ?? modHandel.Magazyny.GrupyDostaw.WgNumer[grp.Shortcut].FirstOrDefault();
                                         
                        if (g != null)
                        {
                            var relation = new RelacjaGrupyDostaw(enovaDocLine);
                            relation.Partia = g;
                            // The group relation covers the whole line quantity.
                            relation.Ilosc = enovaDocLine.Ilosc;

                            modHandel.RelacjeGrupDostw.AddRow(relation);
                        }
                    }
                    else
                    {
                        // For incoming documents the shortcut is handed to an edit worker bound to
                        // this line.
                        var lotWorker = new RelacjaGrupyDostaw.EdycjaWorker();
                        lotWorker.Pozycja = enovaDocLine;
                        lotWorker.Numer = grp.Shortcut;
                    }
                }

                // After lots are handled, an outgoing line whose article must be issued by
                // delivery gets an error when IsLotSet reports that nothing was chosen.
                if (isSale && enovaDocLine.LiczWgDostawy && IsLotSet(enovaDocLine))
                {
                    result.AddError($"Towar '{enovaDocLine.Towar}' dozwolony tylko rozchód towaru wg dostawy");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when no lot is chosen under the definition's lot selection setting. With
        /// the Pozycja flag or Brak, the line must have no Dostawa. With the Grupa flag, no lot
        /// relation may carry a Partia. A setting with neither flag and not Brak returns true.
        /// </summary>
        private static bool IsLotSet(PozycjaDokHandlowego line)
        {
            bool valid = true;
            var method = (line.Dokument.Definicja as DefDokHandlowego).UstawieniaWskazaniePartii.Przedmiot;
            if (method.HasFlag(WyborPartiiPrzedmiot.Pozycja) || method == WyborPartiiPrzedmiot.Brak)
            {
                valid &= line.Dostawa == null;
            }
            if (method.HasFlag(WyborPartiiPrzedmiot.Grupa))
            {
                valid &= line.RelacjePartii.FirstOrDefault(r => r.Partia != null) == null;
            }
            return valid;
        }

        /// <summary>
        /// Either links the line directly to one delivery line by LotId, or runs delivery selection
        /// for the lots in LotsQty, whose Item1 is a delivery line ID and Item2 a quantity.
        /// </summary>
        private static void AddLots<TDoc, TLine>(TLine line, DokumentHandlowy enovaDoc, StoreDocumentLine storeDocumentLine, PozycjaDokHandlowego enovaDocLine)
            where TDoc : LinedDocument<TDoc, TLine>, new()
            where TLine : DocumentLine<TDoc, TLine>, new()
        {
            //relable Lots
            if (storeDocumentLine.LotId > Worm.DbObject.ZeroId)
            {
                PozycjaDokHandlowego lot = HandelModule.GetInstance(enovaDoc.Session).PozycjeDokHan[storeDocumentLine.LotId];

                //there is no validation
                if (lot != null)
                {
                    enovaDocLine.Dostawa = lot;
                    // Quantity and price are set again after Dostawa has been assigned.
                    SetQuantity<TDoc, TLine>(line, enovaDocLine);
                }
            }
            else
            {
                // The worker runs in a context cloned for the line's session and is limited to
                // enovaDocLine.
                Context ctx = Context.Empty.Clone(enovaDocLine.Session);
                DostawaWorker dostawaWorker = new DostawaWorker(ctx, new[] { enovaDocLine }) { Pozycja = enovaDocLine };
                foreach (Zasob zasob in
                    dostawaWorker
                        .Zasoby
                        .Cast<Zasob>()
                        .Where(z => storeDocumentLine.LotsQty.Any(
                            lq => lq.Item1 == z.Partia.Pozycja.ID)))
                {                    
                        // Each resource whose lot's delivery line appears in LotsQty gets its full
                        // available quantity and becomes the focused resource, each inside its own
                        // committed transaction.
                        using (ITransaction t = zasob.Session.Logout(true))
                        {
                        var d = (Soneta.Magazyny.Dostawy.DostawaWorker)ctx.CreateObject(null, typeof(Soneta.Magazyny.Dostawy.DostawaWorker), zasob);
                        d.Ilość = d.IloscDostepna;
                        //Not validating operaty not stable with setting doc parents
                        d.Info.ZasobInfo.FocusedZasob = zasob;

                            t.Commit();
                        }
                    
                }

                // The selection handler is invoked next. Afterwards each listed lot's quantity
                // goes to the last document line carrying that delivery, keeping that line's unit
                // symbol. A lot with no such line is skipped.
                QueryContextInformation resultQ = (QueryContextInformation)dostawaWorker.WybierzDostawe();
                resultQ.GetHandler().DynamicInvoke();
                foreach (var lotQty in storeDocumentLine.LotsQty)
                {
                    var enovaLine = enovaDoc.Pozycje.LastOrDefault(p => p.Dostawa != null && p.Dostawa.ID == lotQty.Item1);
                    if (enovaLine != null)
                        enovaLine.Ilosc = new Quantity(lotQty.Item2, enovaLine.Ilosc.Symbol);
                }
            }
        }

        /// <summary>
        /// A price of 0 or less leaves the line's price as it is, for example a price copied from a
        /// parent line.
        /// </summary>
        private static void SetQuantity<TDoc, TLine>(TLine line, PozycjaDokHandlowego enovaDocLine)
            where TDoc : LinedDocument<TDoc, TLine>, new()
            where TLine : DocumentLine<TDoc, TLine>, new()
        {
            enovaDocLine.Ilosc = new Quantity(line.Quantity, line.Um);
            //Ustawienia ceny tylko gdy dostawca wyśle cenę
            if (line.Price.Value > 0)
                enovaDocLine.Cena = new DoubleCy(line.Price.Value, line.Price.Currency.Name);
        }

        /// <summary>
        /// Documents whose definition type is 106 take the shift path throughout this class.
        /// </summary>
        private static bool IsShiftDocument<TDoc, TLine>(LinedDocument<TDoc, TLine> document)
            where TDoc : LinedDocument<TDoc, TLine>, new()
            where TLine : DocumentLine<TDoc, TLine>, new()
        {
            return document.DocumentDef.Type == 106;
        }

        /// <summary>
        /// Metoda uzupełnia raport ŚP, jeżeli płatność zawiera informację o ewidencji ŚP
        /// Uzpełnienie polega na podpięciu płatności pod raport znaleziony/utworzony na podstawie ewidencji
        /// </summary>
        private static void CreateEspReport(Payment payment, DokumentHandlowy enovaDoc, Naleznosc enovaExistingPayment,
                                        KasaModule modKasa, Result result)
        {
            // The register is looked up by the evidence name and assigned to the payment before
            // the report is built.
            enovaExistingPayment.EwidencjaSP = modKasa.EwidencjeSP.WgNazwy[payment.Evidence.Name];
            //We try to append a line to the report not the documnet
            RaportESP raport = null;
            // Only Kasa registers can yield a report. Any other type leaves raport null and adds
            // an error.
            if (enovaExistingPayment.EwidencjaSP.Typ == TypEwidencjiSP.Kasa)
            {
                //if there is a report for today it'l be found otherwise the new will be created
                raport = ((Soneta.Kasa.Kasa)enovaExistingPayment.EwidencjaSP).NowyRaport(enovaDoc, enovaDoc.Data);
            }
            if (raport == null)
            {
                result.AddError("Ewidencja ŚP musi być typu Kasa");
                return;
            }

            Wplata wplata;
            try
            {
                // A failure while creating the deposit is reported as a warning, not an error, and
                // leaves the payment without a report entry.
                wplata = new Wplata(enovaDoc, raport);
            }
            catch
            {
                //if creating document within report fails, assume that there is no dacument or raport
                result.AddWarning("Brak istniejącego lub otwartego raportu kasowego Ewidencji ŚP");
                return;
            }
            modKasa.Zaplaty.AddRow(wplata);
            // The deposit copies the payment's method and amount and takes the document's
            // contractor as its subject.
            wplata.Podmiot = enovaDoc.Kontrahent;

            wplata.SposobZaplaty = enovaExistingPayment.SposobZaplaty;
            wplata.Opis = "?";
            wplata.Kwota = enovaExistingPayment.Kwota;
        }
    }
}
