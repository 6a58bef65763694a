using System;
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion;
using ParadoxNotion.Serialization.FullSerializer;

namespace NodeCanvas.Framework{

	///IBlackboard is an interface for a storage class of dynamic variables that are also serializable basically containing System.Object
	public interface IBlackboard {
		///An optional name of the blackboard
		string name {get;set;}
		///A dictionary of the Variable name indexed to the actual Variable instance.
		Dictionary<string, Variable> variables {get;set;}
		///Optional Properties Bind target for the blackboard
		GameObject propertiesBindTarget {get;}

		///Add a variable of a given Type and name.
		Variable AddVariable(string varName, Type type);
		///Return a Variable of a given optional Type and name
		Variable GetVariable(string varName, Type ofType = null);
		///Return a Variable of a given generic Type and name
		Variable GetVariable<T>(string varName);
		///Return the value of a variable of a given Type and name
		T GetValue<T>(string varName);
		///Set the value of a variable name
		Variable SetValue(string varName, object value);
		//return all variable names currently in this blackboard
		string[] GetVariableNames();
		///return all variable names filtered on a given Type
		string[] GetVariableNames( Type ofType );
	}
}
