using System;
using System.Reflection;

namespace USModels
{
    /// <summary>
    /// Base of the driver parameter sets: how often a set is sent and the video mode, and a clone
    /// of the runtime type whose arrays are copied, so that list items share none.
    /// </summary>
    public class BasdeParams : ICloneable
    {
        public int ActiveUsedCount { get; set; }
        public int InActiveUsedCount { get; set; }
        public int ResetHardwareUsedCount { get; set; }
        public string VideoMode { get; set; }

        public object Clone()
        {
            object copy = MemberwiseClone();
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(this) is Array array)
                    {
                        field.SetValue(copy, array.Clone());
                    }
                }
            }
            return copy;
        }
    }

    /// <summary>
    /// Marks a property that is sent to the driver: whether it is processed, raised by one or
    /// multiplied before sending.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DriveParamAttribute : Attribute
    {
        public bool doProcess { get; set; }
        public bool doAddOne { get; set; }
        public bool doMultValue { get; set; }
    }

    /// <summary>
    /// Marks a property whose change is sent as a delta.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class NeedProcessDeltaAttribute : Attribute
    {
    }

    /// <summary>
    /// Video output modes of the driver.
    /// </summary>
    public enum VIDEO_MODE
    {
        VIDEO_MODE_B,
        VIDEO_MODE_BB,
        VIDEO_MODE_BM,
        VIDEO_MODE_M,
        VIDEO_MODE_COLOR,
        VIDEO_MODE_PW
    }
}
