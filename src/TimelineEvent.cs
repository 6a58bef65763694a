/*
 * Base for events placed on a day and hour timeline. Subclasses implement ExecuteEvent and Info,
 * and may report a duration in in-game hours. Save data carries type, start time and start day.
 * Each subclass extends the data class, creates its own instance and passes it to the base
 * RetrieveData, which fills in the shared fields.
 */
using System;
using UnityEngine;


[Serializable]
internal class TimelineEventData
{
    public TimelineEventType type;
    public float startTime;
    public int startDay;
}


public abstract class TimelineEvent : MonoBehaviour, IPersistent
{
    [TimeOfDay]
    public float startTime;

    public TimelineEventType type { get; set; }
    
    public int startDay { get; set; }
    
    /// <summary>
    /// Absolute time in hours from day 0: day 2 at hour 6.5 gives 54.5.
    /// </summary>
    public float date => startDay*24 + startTime;

    public virtual float duration => 0.0f;

    public string TimeSpan()
    {
        string startTimeString = HelperFunctions.TimeToString(startTime);
        // The end time is wrapped to the 24-hour clock; events with no duration show "->" in its
        // place.
        string stopTimeString = duration > 0 ? HelperFunctions.TimeToString(Time24(startTime + duration)) : "->"; 
        
        return string.Format("{0}-{1}", startTimeString, stopTimeString);
    }

    protected float Time24(float time)
    {
        // Maps any hour into the range 0 to under 24: 26.5 becomes 2.5, and -1 becomes 23.
        return time - 24*Mathf.Floor(time/24);
    }
    
    /// <summary>
    /// Receives how many real seconds one in-game hour takes at the current clock speed.
    /// </summary>
    public abstract void ExecuteEvent(float currentSecondsPerInGameHour);

    public abstract string Info();

    // Persistence.
    public virtual void ApplyData(object data)
    {
        TimelineEventData typedData = (TimelineEventData) data;
        type = typedData.type;
        startTime = typedData.startTime;
        startDay = typedData.startDay;
    }

    public virtual object RetrieveData(object instance = null)
    {
        // When an instance is given, the shared fields are written into it, so a subclass data
        // object keeps its own fields.
        TimelineEventData typedData = instance == null ? new TimelineEventData() : (TimelineEventData) instance;
        typedData.type = type;
        typedData.startTime = startTime;
        typedData.startDay = startDay;
        
        return typedData;
    }

    public void Consolidate(string uniqueID)
    {
    }
}
