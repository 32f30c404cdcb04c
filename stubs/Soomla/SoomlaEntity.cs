// Stand-in for the Soomla plug-in's SoomlaEntity: the id and name of what the store sells.
namespace Soomla
{
    public abstract class SoomlaEntity<T>
    {
        public readonly string ID;
        public readonly string Name;

        protected SoomlaEntity(string name, string id)
        {
            Name = name;
            ID = id;
        }
    }
}
