// Stand-in for ReactiveUI.Fody.Helpers (not served here): only what ElraTec uses.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>Marks an auto-property whose setter the ReactiveUI Fody weaver makes raise change notifications.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
