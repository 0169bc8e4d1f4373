/*
 * Holds one public id string, null until assigned.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    public class ID
    {
        public string id;
        public ID() { }
    }
}
