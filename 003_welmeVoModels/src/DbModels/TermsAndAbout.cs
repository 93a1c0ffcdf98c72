/*
 * Stores a block of content text under an ID.
 */
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class TermsAndAbout
    {
        public int ID { get; set; }
        public string Content { get; set; }
    }
}
