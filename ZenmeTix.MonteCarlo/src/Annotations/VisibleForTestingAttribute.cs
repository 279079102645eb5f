using System;

namespace ZenmeTix.Annotations
{
   /// <summary>
   /// Marks a member whose visibility is wider than its use in the code needs, so that tests can
   /// reach it.
   /// </summary>
   [AttributeUsage(AttributeTargets.All, Inherited = false)]
   public sealed class VisibleForTestingAttribute : Attribute
   {
   }
}
