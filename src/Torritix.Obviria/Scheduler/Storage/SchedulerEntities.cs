/*
 * Defines the data shapes the scheduler's events take in XML storage. EventNode is a flat record
 * of one event's settings and runtime times, and TorritixSchedulerXml is the root that holds them
 * as a list. Every member is a public read/write property, so XmlSerializer maps each to an
 * element without extra code.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler.Storage
{
    #region Event node

    [Serializable]
    public sealed class EventNode
    {
        public String AppID { get; set; }
        public int EventID { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int Second { get; set; }
        public RecurrenceType RecurrenceType { get; set; }

        #region FOR ONE-TIME EVENT

        public DateTime? ExactTime { get; set; }

        #endregion

        #region FOR DAILY-EVENT

        public int? DayInterval { get; set; }

        #endregion

        #region FOR MONTHLY-EVENT

        public int? Day { get; set; }
        #endregion

        #region FOR WEEKLY-EVENT

        public DayOfWeek? DayOfWeek { get; set; }
        #endregion

        #region RUNTIME DATA

        public DateTime CreateTime { get; set; }
        public DateTime? LastTriggeredTime { get; set; }

        #endregion
    }

    #endregion Event node

    #region Scheduler XML

    [Serializable]
    public sealed class TorritixSchedulerXml
    {
        /// <summary>
        /// Serializes the list as an EventList element whose children are each named Event, not
        /// EventNode.
        /// </summary>
        [XmlArray("EventList")]
        [XmlArrayItem(typeof(EventNode), ElementName = "Event")]
        public List<EventNode> EventList { get; set; }
    }

    #endregion Scheduler XML
}
