using ZenmeTix.TinyIoC;

namespace ZenmeTix
{
    /// <summary>
    /// Static class for helping to register implementation types in the
    /// dependency container.
    /// </summary>
    public static class Registrations
    {
        /// <summary>
        /// Main registration method. Registers types in the processing infrastructure.
        /// </summary>
        public static void RegisterTypes(TinyIoCContainer container)
        {
            // TinyIoC registers interfaces as singletons by default; AsMultiInstance makes each
            // resolve return a new note and a new collection.
            container.Register<INote, Note>().AsMultiInstance();
            container.Register<INoteCollection, NoteCollection>().AsMultiInstance();
            container.Register<IProductList, ProductList>().AsMultiInstance();
        }
    }
}
