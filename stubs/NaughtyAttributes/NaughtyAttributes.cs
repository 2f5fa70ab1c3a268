// Stand-in for the NaughtyAttributes package: inspector attributes only, no behaviour.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode { Always, Editor, Playmode }

    public enum EColor { Clear, White, Black, Gray, Red, Pink, Orange, Yellow, Green, Blue, Indigo, Violet }

    public enum EInfoBoxType { Normal, Warning, Error }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class AllowNestingAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always) { Text = text; SelectedEnableMode = enabledMode; }
        public string Text { get; }
        public EButtonEnableMode SelectedEnableMode { get; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class DropdownAttribute : PropertyAttribute
    {
        public DropdownAttribute(string valuesName) { ValuesName = valuesName; }
        public string ValuesName { get; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class HorizontalLineAttribute : PropertyAttribute
    {
        public HorizontalLineAttribute(float height = 2f, EColor color = EColor.Gray) { Height = height; Color = color; }
        public float Height { get; }
        public EColor Color { get; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string text, EInfoBoxType type = EInfoBoxType.Normal) { Text = text; Type = type; }
        public string Text { get; }
        public EInfoBoxType Type { get; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public MinMaxSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public float MinValue { get; }
        public float MaxValue { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition) { Condition = condition; }
        public string Condition { get; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class ValidateInputAttribute : Attribute
    {
        public ValidateInputAttribute(string callbackName, string message = null) { CallbackName = callbackName; Message = message; }
        public string CallbackName { get; }
        public string Message { get; }
    }
}
