/*
 * Hooks around serialization and deserialization; the fsData is passed by ref, so an implementer
 * can replace it.
 */
using System;

namespace ParadoxNotion.Serialization.FullSerializer{

	public interface fsISerializationCallbacks
	{
		void OnBeforeSerialize(Type storageType);
		void OnAfterSerialize(Type storageType, ref fsData data);
		void OnBeforeDeserialize(Type storageType, ref fsData data);
		void OnAfterDeserialize(Type storageType);
	}
}
