/*
 * Code annotations for static analysis: they carry no behaviour at run time.
 */
using System;

namespace Worm.Core
{
    /// <summary>
    /// The value of the marked element can never be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The value of the marked element may be null, so it has to be checked.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked element is used through reflection or binding, so it is not unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked parameter holds an MVC action name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
    public sealed class AspMvcActionAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked parameter holds an MVC controller name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
    public sealed class AspMvcControllerAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked parameter holds a path to a file or folder of the web site.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class PathReferenceAttribute : Attribute
    {
    }
}
