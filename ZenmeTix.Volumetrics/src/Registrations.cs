/*
 * Binds the volumetrics interfaces to their concrete model classes in a TinyIoC container, so
 * callers can build these objects by interface. Every binding except IProspectMetadata is
 * multi-instance, so each resolve constructs a new object.
 */
using ZenmeTix.TinyIoC;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;

namespace ZenmeTix.Volumetrics
{
    public static class Registrations
    {
        public static void RegisterAllTypes(TinyIoCContainer container)
        {
            // Interfaces can only have one registration
            container
                .Register<IPortfolio, Prospect>()
                .AsMultiInstance();

            // IPortfolio and IProspect both map to Prospect, but each resolve through either one
            // gives a separate object.
            container
                .Register<IProspect, Prospect>()
                .AsMultiInstance();

            container
                .Register<IBook, Zone>()
                .AsMultiInstance();

            container
                .Register<IZone, Zone>()
                .AsMultiInstance();

            container
                .Register<IZoneCollection, ZoneCollection>()
                .AsMultiInstance();

            container
                .Register<IZoneResult, ZoneResult>()
                .AsMultiInstance();

            container
                .Register<IZoneResultsCollection, ZoneResultsCollection>()
                .AsMultiInstance();

            // The factory returns a new ProspectMetadata on each call and ignores both of its
            // arguments.
            container
                .Register<IProspectMetadata>((_, __) => { return new ProspectMetadata(); });

            container
                .Register<IProspectData, ProspectData>()
                .AsMultiInstance();

            container
                .Register<IProspectResult, ProspectResult>()
                .AsMultiInstance();

            container
                .Register<IProspectConfig, ProspectConfig>()
                .AsMultiInstance();
        }
    }
}
