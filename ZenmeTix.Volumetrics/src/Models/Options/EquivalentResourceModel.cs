/*
 * Declares EquivalentResourceModel as an empty class with no members.
 */
using System.ComponentModel.Design;

namespace ZenmeTix.Volumetrics.Models.Options
{
  public class EquivalentResourceModel
  {
  }
}
