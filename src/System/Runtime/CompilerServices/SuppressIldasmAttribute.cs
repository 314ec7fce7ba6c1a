#region using

using System;
using IldasmProtection;

#endregion

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Suppresses ILDasm analysis for the decorated assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class SuppressIldasmAttribute : Attribute
    {
        static SuppressIldasmAttribute instance;

        /// <summary>
        /// Initializes an instance of the <see cref="SuppressIldasmAttribute"/> class.
        /// </summary>
        public SuppressIldasmAttribute()
        {
            // Every construction of the attribute runs the guard check, so reading the attribute
            // through reflection also triggers it.
            Initialize();
        }

        internal static void Initialize()
        {
            IldasmGuard.Check();
        }

        internal static bool IsInstanceMissing()
        {
            return instance == null;
        }

        /// <summary>
        /// Returns null whenever IsInstanceMissing reports true.
        /// </summary>
        internal static SuppressIldasmAttribute GetInstance()
        {
            return instance;
        }
    }
}
