/*
 * Holds a content name and a count. The parameterless constructor and public settable properties
 * let XML serialization rebuild instances.
 */
using System.Xml.Serialization;

namespace Aphelion
{
    public class ItemSaveData
    {
        public ItemSaveData()
        {
            
        }

        public ItemSaveData(string contentName, int count)
        {
            ContentName = contentName;
            Count = count; 
        }

        public string ContentName
        {
            get;
            set;
        }

        public int Count
        {
            get;
            set;
        }
    }
}
