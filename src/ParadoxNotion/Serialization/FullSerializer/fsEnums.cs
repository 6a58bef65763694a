/*
 * Kinds of data a serialized value can hold, plus opt-in/opt-out member serialization policies.
 */
using System;

namespace ParadoxNotion.Serialization.FullSerializer{

	public enum fsDataType
	{
		Array,
		Object,
		Double,
		Int64,
		Boolean,
		String,
		Null
	}

	public enum fsMemberSerialization
	{
		OptIn,
		OptOut,
		Default
	}
}
