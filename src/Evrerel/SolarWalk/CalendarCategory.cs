/*
 * Builds calendar categories from a parsed JSON dictionary and supplies their display values.
 * Create reads the nested "data" map and picks a category type: an event-type category when
 * "eventType" is a non-empty string, otherwise an object category when "object" is. It then fills
 * in the shared id, name, description and media fields. The subclasses override the display
 * properties so that blank local values fall back to the linked event type. Icon rectangles come
 * either from that event type or from a fixed table of object IDs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class CalendarCategory
	{
		protected string _categoryID;
		protected string _name;
		protected string _description;
		
		protected string _mediaID;
			
		
		public virtual string Name { get { return _name; } }
		public virtual string Description { get { return _description; } }
		public virtual Rect IconRect { get { return new Rect(0, 0, 0, 0); } }
		public virtual string MediaID { get { return _mediaID; } }
		

		/// <summary>
		/// Returns null when neither key yields a non-empty string. "eventType" wins when both keys
		/// are usable, so data with eventType "x" and object "y" gives a CalendarCategoryByType.
		/// Values are cast with as, so non-string entries become null, and the overrides treat null
		/// as empty.
		/// </summary>
		public static CalendarCategory Create(IDictionary djson)
		{
			CalendarCategory res = null;
			IDictionary data = djson["data"] as IDictionary;
			
			if (data.Contains("eventType"))
			{
				string eventTypeID = data["eventType"] as string;
				if (string.IsNullOrEmpty(eventTypeID) == false)
				{
					res = new CalendarCategoryByType(eventTypeID);
				}
			}
			
			if (res == null)
			{
				if (data.Contains("object"))
				{
					string objectID = data["object"] as string;
					if (string.IsNullOrEmpty(objectID) == false)
					{
						res = new CalendarCategoryByObject(objectID);
					}
				}
			}
			
			if (res != null)
			{
				// The id comes from the outer dictionary, while the display fields come from the
				// nested data map.
				res._categoryID = djson["_id"] as string;
				res._name = data["name"] as string;
				res._description = data["description"] as string;
				res._mediaID = data["media"] as string;
			}
			
			return res;
		}
	}
	
	public class CalendarCategoryByType : CalendarCategory
	{
		public CalendarCategoryByType(string eventTypeID)
		{
			EventTypeID = eventTypeID;
		}
		
		/// <summary>
		/// Links the event type immediately so the fallbacks below can use it. The string
		/// constructor leaves eventType null until it is assigned through the public setter.
		/// </summary>
		public CalendarCategoryByType(CalendarEventType eventType)
		{
			EventTypeID = eventType.ID;
			this.eventType = eventType;
		}
		
		public string EventTypeID { get; private set; }
		public CalendarEventType eventType { get; set; }
		
		
		public override string Name { get { return string.IsNullOrEmpty(_name) ? eventType.Name : _name; } }
		public override string Description { get { return string.IsNullOrEmpty(_description) ? eventType.Description : _description; } }
		/// <summary>
		/// Uses the local media when it is set, otherwise the event type's media, and an empty
		/// string when no event type is linked.
		/// </summary>
		public override string MediaID { get { return string.IsNullOrEmpty(_mediaID) ? (eventType != null ? eventType.MediaID : string.Empty) : _mediaID; } }
		
		public override Rect IconRect { get { return (eventType == null) ? base.IconRect : eventType.IconRect; } }
	}
	
	public class CalendarCategoryByObject : CalendarCategory
	{
		public CalendarCategoryByObject(string objectID)
		{
			ObjectID = objectID;
		}
		
		public string ObjectID { get; private set; }
		public SkyObject skyObject { get; set; }
		
		/// <summary>
		/// Maps five fixed object IDs to 40x40 rectangles whose positions are multiples of 40. Any
		/// other ID gets the zero-sized rectangle from the base class.
		/// </summary>
		public override Rect IconRect
		{ 
			get
			{
				if (ObjectID == "6-25544")
				{
					return new Rect(40, 120, 40, 40);
				}
				
				if (ObjectID == "10-199706101")
				{
					return new Rect(120, 120, 40, 40);
				}

				if (ObjectID == "10-201107001")
				{
					return new Rect(80, 120, 40, 40);
				}

				if (ObjectID == "10-200600101")
				{
					return new Rect(0, 160, 40, 40);
				}
				
				if (ObjectID == "6-20580")
				{
					return new Rect(0, 120, 40, 40);
				}
				
				return base.IconRect;
			}
		}
	}
}
