// Stand-in for the engine's script attributes (SerializeField, PropertyAttribute, HeaderAttribute, TooltipAttribute,
// RangeAttribute, HideInInspector, CreateAssetMenuAttribute, RequireComponent, ExecuteInEditMode).
using System;

namespace UnityEngine
{
    /// <summary>A private field the engine serializes (copied by Instantiate, filled when null).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
        protected PropertyAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
            Header = header;
        }

        /// <summary>
        /// The engine has public readonly fields header, tooltip, min and max; these stubs keep
        /// them as internal properties.
        /// </summary>
        internal string Header { get; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
            Tooltip = tooltip;
        }

        internal string Tooltip { get; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }

        internal float Min { get; }

        internal float Max { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }

        public string menuName { get; set; }
    }

    /// <summary>AddComponent of the annotated type first adds the required component if missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The engine also has two- and three-type constructors; this stub has only one.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            Types = new[] { requiredComponent };
        }

        internal Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
