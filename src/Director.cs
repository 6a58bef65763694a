/*
 * Keeps an in-game clock of days and hours, moves it forward each frame, and fires queued timeline
 * events in date order. Events come in through AddEvent, either from AddDay, which asks a Day for
 * the events of the next day index, or from saved data in OnLevelLoaded. Adding an event marks the
 * list unsorted, and the next Update or load sorts it again. Update compares absolute hours (day
 * times 24 plus hour) with the date of the head event, then executes that event, deactivates its
 * object and removes it. OnLevelSaved and OnLevelLoaded save and restore the clock, the pending
 * events and the FSMOwner's current state name.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using DG.Tweening;
using Helpers;
using NodeCanvas.StateMachines;


public class Director : Controller
{
	/// <summary>
	/// Update multiplies frame time by this value, and ExecuteEvent receives a duration divided by
	/// it, so at 2 the clock runs twice as fast and that duration halves.
	/// </summary>
	public float clockSpeedModifier = 1f;
	/// <summary>
	/// Its reciprocal is cached in _gameHoursPerSecond only inside OnLevelLoaded, so changing this
	/// value later does not change the clock rate until the next load.
	/// </summary>
	public float secondsPerInGameHour = 5f;

	/// <summary>
	/// Update moves the clock only while this is true, but it checks events for firing either way.
	/// </summary>
	public bool playing
	{
		get;
		set;
	}

	// gets the name of the next event in the timeline
	public string nextEventName
	{
		get
		{
			// The head is the earliest event only after SortEvents has run; after an AddEvent it
			// may be out of order until the next Update.
			if (_events.Count > 0)
			{
				return _events.First().name;
			}
			return "None";
		}
	}

	public float currentTime
	{
		get
		{
			return _currentTime;
		}
	}

	public int currentDay
	{
		get
		{
			return _currentDay;
		}
	}

	/// <summary>
	/// On a fresh level the day is 0 and the last added day is -1, so this stays true until the
	/// first AddDay call.
	/// </summary>
	public bool needToAddDay
	{
		get
		{
			return _currentDay > _lastDayAdded;
		}
	}

    /// <summary>
    /// Creates the event list and caches the FSMOwner; OnLevelLoaded, AddDay and Update all use
    /// them, so this must run first.
    /// </summary>
    public override void Init()
    {
        _events = new LinkedList<TimelineEvent>();
        _fsm = GetComponent<FSMOwner>();
    }

    public override void OnLevelLoaded(Storage storage = null) {
        // A null storage means a fresh level: clear the events, start at day 0, set the last added
        // day to -1 so the first AddDay generates day 0, and start the FSM from its default prime
        // node.
        if (storage == null) {
            _events.Clear();
            _currentDay = 0;
            _lastDayAdded = -1;
            _fsm.StartBehaviour();
        } else {
            var directorData = (DirectorData)storage.directorData;

            clockSpeedModifier = directorData.clockSpeedModifier;
            secondsPerInGameHour = directorData.secondsPerInGameHour;
            _currentDay = directorData.currentDay;
            _currentTime = directorData.currentTime;
            _lastDayAdded = directorData.lastDayAdded;

            foreach (TimelineEventData eventData in directorData.timelineEvents) {
                TimelineEvent timelineEvent = null;
                // Each restored event gets its own new GameObject, which AddEvent then parents
                // under the director.
                GameObject eventInstance = new GameObject();
                switch (eventData.type) {
                    case TimelineEventType.EndGame:
                        Debug.LogWarning("'End Game' events are no longer used. This is a bug.");
                        timelineEvent = eventInstance.AddComponent<TimelineEventEndGame>();
                        break;
                    case TimelineEventType.PlayTrack:
                        timelineEvent = eventInstance.AddComponent<TimelineEventPlayTrack>();
                        break;
                    case TimelineEventType.PushBlenderState:
                        timelineEvent = eventInstance.AddComponent<TimelineEventPushBlenderState>();
                        break;
                    case TimelineEventType.RetreatTrolls:
                        timelineEvent = eventInstance.AddComponent<TimelineEventRetreatTrolls>();
                        break;
                    case TimelineEventType.SpawnWave:
                        timelineEvent = eventInstance.AddComponent<TimelineEventSpawnWave>();
                        break;
                    case TimelineEventType.OpenPortal:
                        timelineEvent = eventInstance.AddComponent<TimelineEventOpenPortal>();
                        break;
                    default:
                        KingdomException.Throw("Trying to deserialize unsupported TimelineEvent: " + eventData.type);
                        break;
                }

                timelineEvent.ApplyData(eventData);
                AddEvent(timelineEvent);
                // The name is built after ApplyData, so the time span and info text reflect the
                // loaded values.
                eventInstance.name = timelineEvent.TimeSpan() + " " + timelineEvent.Info();
            }

            // Resumes the FSM at the saved state by making the node with that name the prime node
            // before starting.
            _fsm.behaviour.primeNode = _fsm.behaviour.GetNodeWithName<FSMState>(directorData.state);
            _fsm.StartBehaviour();
        }
        playing = true;
        // Computed only here; for example, 5 seconds per hour gives 0.2 hours per second, so one
        // in-game day lasts 120 real seconds at modifier 1.
        _gameHoursPerSecond = 1f / secondsPerInGameHour;

        //IF WE LOADING A GAME, THERE'S NO DAYS THAT WOULD ADD THE FIRST BLENDER STATE
        SortEvents();
        // The list was just sorted, so the break applies only the earliest PushBlenderState event
        // to the blender right away.
        foreach (var evnt in _events) {
            var blenderEvent = evnt as TimelineEventPushBlenderState;
            if (blenderEvent != null) {
                Controllers.blender.AddState(blenderEvent.state, 0, 0, 1);
                break;
            }
        }

        Controllers.achievementController.SetCounter(AchievementController.Counter.Day, _currentDay);
    }

	/// <summary>
	/// Writes the fields OnLevelLoaded reads back, including each pending event's data in list
	/// order and the current state name, which loading looks up by name.
	/// </summary>
	public override void OnLevelSaved (Storage storage) {
		var directorData = new DirectorData();

		directorData.clockSpeedModifier = clockSpeedModifier;
		directorData.secondsPerInGameHour = secondsPerInGameHour;
		directorData.currentDay = _currentDay;
		directorData.currentTime = _currentTime;
		directorData.lastDayAdded = _lastDayAdded;
        directorData.state = _fsm.currentStateName;

        directorData.timelineEvents = new List<object>();

        foreach (TimelineEvent timelineEvent in _events) {
			directorData.timelineEvents.Add(timelineEvent.RetrieveData());
		}

		storage.directorData = directorData;
	}

	// Updates the director and moves time forward
	void Update () {
		if (playing) {
			// For example, a 0.016-second frame at modifier 1 and 0.2 hours per second adds 0.0032
			// hours.
			float deltaTime = Time.deltaTime * clockSpeedModifier;
			_currentTime += deltaTime * _gameHoursPerSecond;
			// Subtracting 24 carries the excess into the new day, but only one day rolls over per
			// frame; for example, 25.5 after AdvanceTime becomes 1.5 on the next day.
			if (_currentTime >= 24) {
				_currentDay += 1;
				_currentTime -= 24;
			}
		}

		// Sorting waits until here, so several AddEvent calls in one frame cost a single sort.
		if (_needsSort) {
			SortEvents();
		}

		// Triggers timeline events at the correct time
		if (_events.Count > 0) {
			var currentEvent = _events.First();
			var eventTime = currentEvent.date;
			// For example, day 2 at hour 6 is 54, and an event dated 54 fires on the first frame
			// after time passes 54, because the comparison is strict.
			var time = _currentTime + _currentDay * 24;
			// At most one event fires per frame, so several overdue events fire on successive
			// frames.
			if (time > eventTime)
			{
				// Passes the real seconds one in-game hour takes at the current speed, for example
				// 5 / 2 = 2.5 at double speed.
				currentEvent.ExecuteEvent(secondsPerInGameHour / clockSpeedModifier);
                // The event object is deactivated rather than destroyed, so it stays a child of
                // the director.
                currentEvent.gameObject.SetActive(false);
				_events.RemoveFirst();
			}
		}
	}

	//Sorts the events in ascending order based on their date
	private void SortEvents()
	{
		// OrderBy is a stable sort, so events with equal dates keep the order in which they were
		// added.
		_events = new LinkedList<TimelineEvent>(_events.OrderBy(evnt => evnt.date));

        // Sort events by the order in which they would appear in a sorted list
        foreach (var ev in _events)
        {
            // Reorders the child transforms so the hierarchy lists events in firing order.
            ev.transform.SetAsLastSibling();
        }

		_needsSort = false;
	}

	//Adds a day on the timeline
	public void AddDay(Day day)
	{
		// The counter is incremented first, so on a fresh level the first call generates the
		// events of day 0.
		_lastDayAdded++;
		foreach (TimelineEvent timelineEvent in day.GenerateEvents(_lastDayAdded))
		{
			AddEvent(timelineEvent);
		}
	}

	//Adds an event to the linked list of timeline events
	private void AddEvent(TimelineEvent evnt)
	{
		_events.AddLast(evnt);
        evnt.transform.parent = transform;
		_needsSort = true;
	}

	//Advances time over a period of time
	//@param hours, the amount of hours to advance time by
	public void AdvanceTime(float hours = 1)
	{
		// Only adds hours; the day rollover happens in the next Update, one day per frame.
		_currentTime += hours;
	}

	//Adv time to a new specified time
	//@param new time
	public void AdvanceTimeTo(float newTime)
	{
		// Moves to the next day if the target hour has already passed; for example, at 22 a target
		// of 6 becomes 30 and time advances 8 hours.
		if (newTime < _currentTime)
		{
			newTime += 24;
		}
		AdvanceTime(newTime - _currentTime);
	}

    public void OrganizeTimelineFSM()
    {
        var fsm = GetComponent<FSMOwner>();
        // A new random value marks this pass, so each ActionAddDay resets its per-pass counters
        // the first time the pass reaches it.
        OrganizeTimelineNode(fsm.graph.primeNode, 0, UnityEngine.Random.value);
    }

    private void OrganizeTimelineNode(NodeCanvas.Framework.Node node, int dayNum, float visitID, bool isLoop = false)
    {
        // Every node reached is cast to ActionState, and when it has actions its first action is
        // treated as an ActionAddDay.
        var fState = node as ActionState;
        var list = fState.actionList;


        if (list.actions.Count > 0)
        {
            var addDay = list.actions[0] as ActionAddDay;

            if(addDay.lastVisitID != visitID)
            {
                addDay.Init(visitID);
            }
            // A node entered more than 10 times in a pass is marked as in a loop, and a later
            // arrival along a looping path stops there, which ends recursion through cycles.
            if (isLoop && addDay.inLoop)
            {
                return;
            }
            addDay.visitCount++;
            isLoop = addDay.visitCount > 10;
            addDay.inLoop = isLoop;
            // Both bounds get the day count built up along the current path, so the last visit
            // sets them.
            addDay.minDay = dayNum;
            addDay.maxDay = dayNum;
            fState.name = addDay.nodeName;
            // The children see days offset by this node's amount.
            dayNum += addDay.amount;
        }

        var count = node.outConnections.Count;
        for (int i = 0; i < count; i++)
        {
            var conn = (FSMConnection)node.outConnections[i];
            // With three branches the probabilities are 1/3, 1/2 and 1; if the FSM tests
            // connections in order and takes the first that passes, each branch gets an equal
            // one-third chance.
            if (conn.condition is NodeCanvas.Tasks.Conditions.Probability)
            {
                ((NodeCanvas.Tasks.Conditions.Probability)conn.condition).probability = 1f/(count - i);
            }
            else
            {
                // A condition of any other type is replaced by a new Probability task created on
                // the node's graph.
                conn.condition = (NodeCanvas.Tasks.Conditions.Probability)NodeCanvas.Framework.Task.Create(typeof(NodeCanvas.Tasks.Conditions.Probability), node.graph);
                ((NodeCanvas.Tasks.Conditions.Probability)conn.condition).probability = 1f / (count - i);
            }

            OrganizeTimelineNode(conn.targetNode, dayNum, visitID, isLoop);
        }
    }

	private int _currentDay;
	private float _currentTime;
	private float _gameHoursPerSecond;
	/// <summary>
	/// Index of the last day passed to Day.GenerateEvents; -1 on a fresh level.
	/// </summary>
	private int _lastDayAdded;
	private FSMOwner _fsm;
	private LinkedList<TimelineEvent> _events;
	/// <summary>
	/// Set by AddEvent and cleared by SortEvents.
	/// </summary>
	private bool _needsSort;
}
