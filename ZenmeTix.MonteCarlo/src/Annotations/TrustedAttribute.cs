using System;

namespace ZenmeTix.Annotations
{
   /// <summary>
   /// Marks a parameter whose argument the caller has already checked, so the method takes it as
   /// it comes.
   /// </summary>
   [AttributeUsage(AttributeTargets.Parameter)]
   public sealed class TrustedAttribute : Attribute
   {
   }
}
