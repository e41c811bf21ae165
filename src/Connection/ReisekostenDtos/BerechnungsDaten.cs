/*
 * Holds the computed per-day entries together with three summed amounts for a travel-expense
 * calculation.
 */
using System.Collections.Generic;

namespace Lannetra.Service.Intranet.Connection.ReisekostenDtos
{
    public class BerechnungsDaten
    {
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public IList<TagesangabeBerechnet> Tagesangaben { get; set; } = new List<TagesangabeBerechnet>();

        public double SummeVorschuss { get; set; }

        public double SummeZahlungsarten { get; set; }

        public double AbzugSachbezuege { get; set; }
    }
}
