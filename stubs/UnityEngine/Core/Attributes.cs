// Stand-in for UnityEngine's inspector/serialization attributes (engine): markers only; SerializeField is honoured
// by the stand-in serializer (DataLoader, Instantiate, JsonUtility), RequireComponent by AddComponent.
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }  // no target restriction, as in Unity
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
}

namespace UnityEngine.Serialization
{
	// src only imports this namespace (LocalPlayVideoToDub); this is its one attribute.
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
