/*
 * Plain holder for a single public id string.
 */
namespace Calmenia.BookEngine.ChalkBox
{
    public class ID
    {
        public string id;
        
        public ID ()
        {
        }
    }
}
