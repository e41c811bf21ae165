namespace Lannetra.Service.Intranet.Travel
  {
    using System.Runtime.Serialization;
    using Connection;

    /// <summary>
    /// Repräsentiert einen Posteingangselement.
    /// </summary>
    [DataContract]
    internal class InboxItemV2Travel : InboxItemV2
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="InboxItemV2Travel"/> class.
      /// </summary>
      /// <param name="item1">Eine Posteingangselement. </param>
      /// <param name="resultItem">Eine Listenelement der Ergebnisse.</param>
      /// <param name="details">Repräsentiert ein Detail der Antrag auf Dienstreise.</param>
      internal InboxItemV2Travel(InboxItemV1 item1, RequestListItem resultItem, TravelRequestDetailLine details)
        : base(item1, resultItem)
      {
        // The travel details are kept next to the generic inbox data from the base. The setter is
        // private, so they can only be set through this constructor.
        this.TravelDetails = details;
      }

      /// <summary>
      /// Gets die Details eines Antrages auf Dienstreise.
      /// </summary>
      [DataMember]
      internal TravelRequestDetailLine TravelDetails { get; private set; }
    }
  }
