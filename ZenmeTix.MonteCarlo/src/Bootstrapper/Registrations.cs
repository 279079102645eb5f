using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZenmeTix.Bootstrapper
{
   /// <summary>
   /// How long an instance made from a registration lives.
   /// </summary>
   public enum Lifetime
   {
      /// <summary>One instance for each container.</summary>
      PerContainer,
   }

   /// <summary>
   /// The registrations a component hands to the container that bootstraps it.
   /// </summary>
   public interface IInternalConfiguration
   {
      IEnumerable<TypeRegistration> GetTypeRegistations();
      IEnumerable<CollectionTypeRegistration> GetCollectionTypeRegistrations();
   }

   /// <summary>
   /// One implementation registered for one type.
   /// </summary>
   public class TypeRegistration
   {
   }

   /// <summary>
   /// Several implementations registered for one type, each under the name held by its static
   /// member <see cref="KeyMemberName"/>.
   /// </summary>
   public class CollectionTypeRegistration
   {
      public CollectionTypeRegistration(Type registrationType, IEnumerable<Type> implementationTypes, string keyMemberName, Lifetime lifetime)
      {
         RegistrationType = registrationType;
         ImplementationTypes = implementationTypes;
         KeyMemberName = keyMemberName;
         Lifetime = lifetime;
      }

      public Type RegistrationType { get; }
      public IEnumerable<Type> ImplementationTypes { get; }
      public string KeyMemberName { get; }
      public Lifetime Lifetime { get; }
   }

   /// <summary>
   /// Finds types in the assemblies loaded into the current application domain.
   /// </summary>
   public static class AppDomainAssemblyTypeScanner
   {
      /// <summary>
      /// Every concrete type that can be assigned to <typeparamref name="T"/>.
      /// </summary>
      public static IEnumerable<Type> TypesOf<T>()
      {
         return AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(loadableTypes)
            .Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t));
      }

      private static IEnumerable<Type> loadableTypes(Assembly assembly)
      {
         try
         {
            return assembly.GetTypes();
         }
         catch (ReflectionTypeLoadException e)
         {
            return e.Types.Where(t => t != null);
         }
      }
   }
}
