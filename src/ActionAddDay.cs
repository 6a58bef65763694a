/*
 * Behaviour-tree action on a Director that adds a random batch of days from its configured list
 * and then finishes, but only once the director reports that a day is needed. The node label and
 * info text summarise the possible day range and the waves involved. minDay and maxDay only ever
 * widen, so Init has to reset them first.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;


using System.Linq;
using System.Collections.Generic;
using System;


[Category("Kingdom")]
[Name("AddDay")]
public class ActionAddDay : ActionTask<Director> {
	
    public List<Day> days;
	private int _minDay;
	private int _maxDay;
    public int amount = 1;
    public int randomAmount;
    [System.NonSerialized]
    public int visitCount = 0;
    [System.NonSerialized]
    public bool inLoop = false;
    [System.NonSerialized]
    public float lastVisitID;
	
	/// <summary>
	/// Assigning this can only lower the stored value, and maxDay can only raise its own. A series
	/// of assignments therefore records the extreme, starting from the sentinels that Init sets.
	/// </summary>
	public int minDay {
		get { return _minDay; }
		set { _minDay = Mathf.Min(value, _minDay); }
	}
	
	public int maxDay {
		get { return _maxDay; }
		set { _maxDay = Mathf.Max(value, _maxDay); }
	}
	
	public string nodeName {
		get {
			// Example: minDay 3, maxDay 5, amount 2 and randomAmount 1 give "Day 3-7", because 5 +
			// 2 + 1 - 1 = 7.
			if (minDay == maxDay && amount == 1) {
				return string.Format("Day {0}", minDay);
			}
			if (inLoop) {
				return string.Format("Day {0}+", minDay);
			}
			return string.Format("Day {0}-{1}", minDay, maxDay + amount + randomAmount - 1);
		}
	}
	
	protected override string info
	{
		get {
			if (days.Count == 0 || days[0] == null) {
				return "EMPTY";
			}
            HashSet<string> waveNames = new HashSet<string>();
            string daysStr = string.Empty;
            for (int i = 0; i < days.Count; i++) {
                // A line break replaces the comma before items 5, 10 and so on, so each line holds
                // five day names. Each wave name appears only once because it goes into a set.
                string separator = i == 0 ? string.Empty : (i % 5 == 0 ? "\n" : ", ");
                if (days[i] != null) {
                    daysStr += separator + days[i].name;
                    waveNames.Add(days[i].wave.name);
                }
            }
            
            string numDaysString;
            if (randomAmount == 0) {
                numDaysString = string.Format("{0}", amount);
            } else {
                numDaysString = string.Format("{0} to {1}", amount, amount + randomAmount);
            }
			return string.Format("Pick {0} days from: \n{1} \n\nWaves: {2}", numDaysString, daysStr, string.Join(",", waveNames.ToArray()));
		}
	}
	
	public void Init(float newVisitID) {
		_minDay = int.MaxValue;
		_maxDay = int.MinValue;
		visitCount = 0;
        inLoop = false;
        lastVisitID = newVisitID;
	}
	
	protected override void OnExecute() {
		// The action keeps running, checking again on each update, until the director asks for a
		// day.
		if (agent.needToAddDay) {
			AddDays();
			EndAction();
		}
	}
	
	protected override void OnUpdate() {
		if (agent.needToAddDay) {
			AddDays();
			EndAction();
		}
	}
	
	private void AddDays() {
		// Integer Random.Range excludes its upper bound, so this adds 0 to randomAmount-1 extra
		// days. With randomAmount 0 it adds none.
		int numDays = amount + UnityEngine.Random.Range(0, randomAmount);
		// Remove used days from the list 
		// (once all the days are used, refill this list) 
        List<Day> remainingDays = null;
        for (int i = 0; i < numDays; i++) {
            // Days are drawn without repeats until the copy runs out, and then the copy is
            // refilled. With 2 days and numDays 3, the first two picks differ and the third may
            // match either one.
            if (remainingDays == null || remainingDays.Count == 0) {
                remainingDays = new List<Day>(days);
            }
            int j = UnityEngine.Random.Range(0, remainingDays.Count);
            agent.AddDay(remainingDays[j]);
            remainingDays.RemoveAt(j);
        }
	}
}
