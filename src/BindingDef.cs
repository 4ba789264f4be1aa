/*
 * Immutable record of one binding: Id keys the icon lookup and names its sprite, while the text
 * fields and Weight pass unchanged into TrinketRegistry.RegisterBinding.
 */
namespace BrisaVio
{
    // One mod binding as the picker shows it.
    internal sealed class BindingDef
    {
        public readonly string Id;
        public readonly string Title;
        public readonly string Description;
        public readonly string Flavor;
        public readonly string Info;
        public readonly float Weight;
        /// <summary>
        /// Only a file name: LoadIcons puts "BrisaVio.images." in front of it to form the embedded
        /// resource name it loads.
        /// </summary>
        public readonly string IconFile;

        public BindingDef(string id, string title, string description, string flavor, string info, float weight, string iconFile)
        {
            Id = id;
            Title = title;
            Description = description;
            Flavor = flavor;
            Info = info;
            Weight = weight;
            IconFile = iconFile;
        }
    }
}
