/*
 * Carries one computed per-day travel-expense entry as a data contract. The constructor copies
 * every value from an IMyCenterTagesangaben source, field by field with no conversion, so the
 * nullable values keep their nulls. Only the properties marked DataMember are serialized. The
 * properties have public setters, so callers can change a copied value afterwards.
 */
using Lannetra.TravelExpenses.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection.ReisekostenDtos
{
    [DataContract()]
    public class TagesangabeBerechnet
    {
        /// <summary>
        /// The argument must not be null, because its first property read would throw a
        /// NullReferenceException.
        /// </summary>
        public TagesangabeBerechnet(IMyCenterTagesangaben myCenterTagesangaben)
        {
            this.ReiseId = myCenterTagesangaben.ReiseId;
            this.MitarbeiterId = myCenterTagesangaben.MitarbeiterId;

            this.DatumTagesangabe = myCenterTagesangaben.DatumTagesangabe;

            this.Kostenart = myCenterTagesangaben.Kostenart;
            this.Belegnummer = myCenterTagesangaben.Belegnummer;
            
            this.SachbezugFruehstueckMittagAbendessen = myCenterTagesangaben.SachbezugFruehstueckMittagAbendessen;
            this.SteuerlicherHoechstbetrag = myCenterTagesangaben.SteuerlicherHoechstbetrag;
            this.SonstigeMahlzeiten = myCenterTagesangaben.SonstigeMahlzeiten;
            this.Erstattung = myCenterTagesangaben.Erstattung;
            this.Waehrung = myCenterTagesangaben.Waehrung;
            this.Kurs = myCenterTagesangaben.Kurs;
        }
        /// <summary>
        /// ReiseId is the only member that cannot be null; every other value may be absent.
        /// </summary>
        [DataMember()]
        public int ReiseId { get; set; }

        [DataMember()]
        public int? MitarbeiterId { get; set; }

        [DataMember()]
        public DateTime? DatumTagesangabe { get; set; }

        [DataMember()]
        public string Kostenart { get; set; }

        [DataMember()]
        public string Belegnummer { get; set; }

        [DataMember()]
        public double? SachbezugFruehstueckMittagAbendessen { get; set; }

        [DataMember()]
        public double? SteuerlicherHoechstbetrag { get; set; }

        [DataMember()]
        public double? SonstigeMahlzeiten { get; set; }

        [DataMember()]
        public double? Erstattung { get; set; }

        [DataMember()]
        public string Waehrung { get; set; }

        [DataMember()]
        public double? Kurs { get; set; }
    }
}
