using System;

namespace ALRITRA.Library.MultiLingual
{
    /// <summary>
    /// Marks a class whose static MLString fields MultiLingualController translates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MLClassAttribute : Attribute
    {
    }
}
