// Stand-in for the Unity engine (UnityEngine): the script attributes the game uses. SerializeField marks
// the private fields that Instantiate copies and JsonUtility writes; RequireComponent is honoured by
// AddComponent; the others are plain markers. Two carry the Attribute suffix because the game names them
// both ways.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponentAttribute(Type requiredComponent) { this.m_Type0 = requiredComponent; }
        public RequireComponentAttribute(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { this.m_Type1 = requiredComponent2; }
        public RequireComponentAttribute(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { this.m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponentAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
