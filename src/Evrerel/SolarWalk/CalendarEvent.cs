using System.Collections;
using System.Collections.Generic;
using System;
using Evrerel.Sky;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    /*
    Supported event properties

    "_id" - id of the event. string.

    "data" - a dictionary contains extra event data
       "name" - name of the event
       "info" - description of the event. Will be taken from the event type if empty.
       "url" - related url
       "media" - specify custom event icon. Will be taken from the event type if empty.
       "type" - event type. If empty, the event gets the "Custom" type.

       "objects" - list of ids of the bodies related to the event.

       "selectedObject" - id of the sky object to display for this event.

       "startDate", "endDate" - start and end of the event (JD). An endDate of 0 means the event has no end.
    */
    public class CalendarEvent
    {
        private string _eventID;
        private string _name;
        private string _description;
        private string _url;
        private string _mediaID;
        private string _typeID;
        private double? _startJD;
        private double? _finishJD;
        private List<string> _objectIDs;
        private string _selectedObjectID;

        /// <summary>
        /// Reads one downloaded event record; "_id" and "data" must both be present, and "data"
        /// must be a dictionary, or the lookups below throw.
        /// </summary>
        public CalendarEvent(IDictionary djson)
        {
            _eventID = djson["_id"] as string;
            IDictionary data = djson["data"] as IDictionary;
            _name = data["name"] as string;
            _description = data["info"] as string;
            _url = data["url"] as string;
            _mediaID = data["media"] as string;

            if (data.Contains("type"))
                _typeID = data["type"] as string;

            // A missing type and an empty type string both fall back to "Custom", so TypeID is
            // never null or empty after construction.
            if (string.IsNullOrEmpty(_typeID))
            {
                Debug.Log("<color=blue>Event " + _eventID + "(" + _name + ") has custom type</color>");
                _typeID = "Custom";
            }

            _selectedObjectID = data["selectedObject"] as string;

            // A non-list "objects" value is ignored and leaves an empty id list; every entry must
            // be a string, or the foreach cast throws.
            var objects = data["objects"] as List<object>;
            _objectIDs = new List<string>();
            if (objects != null)
            {
                foreach (string objectID in objects)
                    _objectIDs.Add(objectID);
            }

            // Without a start date the event is logged and given JD 0, so StartDate always has a
            // value even though its type allows null.
            if (data.Contains("startDate"))
            {
                _startJD = Convert.ToDouble(data["startDate"]);
            }
            else
            {
                _startJD = 0d;
                Debug.Log("<color=red>Event " + _eventID + "(" + _name + ") has no JD</color>");
            }

            if (data.Contains("endDate"))
            {
                _finishJD = Convert.ToDouble(data["endDate"]);
                // An end date of exactly 0 is stored as null, meaning the event has no end.
                if (_finishJD.Value == 0d)
                    _finishJD = null;
            }
            else
            {
                _finishJD = null;
            }
        }

        public string EventID
        {
            get { return _eventID; }
        }

        public string SelectedObjectID
        {
            get { return _selectedObjectID; }
        }

        public CalendarEventType TypeOfEvent { get; set; }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// An empty own description falls back to the type's text, and to an empty string when no
        /// type is assigned yet.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(_description))
                {
                    if (TypeOfEvent != null)
                        return TypeOfEvent.Description;
                    return string.Empty;
                }
                return _description;
            }
        }

        public double? StartDate
        {
            get { return _startJD; }
        }

        public double? FinishJD
        {
            get { return _finishJD; }
        }

        public string TypeID
        {
            get { return _typeID; }
        }

        public Rect IconRect
        {
            get { return TypeOfEvent == null ? new Rect(0f, 0f, 0f, 0f) : TypeOfEvent.IconRect; }
        }

        /// <summary>
        /// Same fallback as Description: own media id first, then the type's media id, then an
        /// empty string.
        /// </summary>
        public string MediaID
        {
            get
            {
                if (string.IsNullOrEmpty(_mediaID))
                {
                    if (TypeOfEvent != null)
                        return TypeOfEvent.MediaID;
                    return string.Empty;
                }
                return _mediaID;
            }
        }

        public ICollection<string> ObjectIDs
        {
            get { return _objectIDs; }
        }

        public bool HasObjectID(string objectID)
        {
            return _objectIDs.Contains(objectID);
        }

        public bool IsOfType(string typeID)
        {
            return EventTypeMatchesCategoryType(_typeID, typeID);
        }

        /// <summary>
        /// This is a suffix match, not an equality check, so a category id that ends with the
        /// event's type id counts as a match. A null category never matches.
        /// </summary>
        public static bool EventTypeMatchesCategoryType(string eventTypeId, string categoryTypeId)
        {
            return categoryTypeId != null && categoryTypeId.EndsWith(eventTypeId);
        }

        /// <summary>
        /// Looks the type up under the "eventType_2_" prefix; an unknown type is logged as an error
        /// and reported as no match instead of throwing.
        /// </summary>
        public bool IsOfType(EventType type)
        {
            if (!CalendarEventType.TypeByID.ContainsKey("eventType_2_" + TypeID))
            {
                Debug.LogError("Error for event " + _name + ", Type = " + TypeID);
                return false;
            }
            return CalendarEventType.TypeByID["eventType_2_" + TypeID] == type;
        }

        public SkyObject SelectedObject
        {
            get
            {
                SkyObject skyObject = CalendarProvider.GetSkyObjectByObjectId(_selectedObjectID);
                return skyObject;
            }
        }

        public class EventLocation
        {
            public double lat;
            public double lon;
            public double radius;
        }
    }
}
