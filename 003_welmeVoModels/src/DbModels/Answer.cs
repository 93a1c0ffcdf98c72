using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    /// <summary>
    /// One answer option of a question, linked by QuestionID; Identifier names the answer inside
    /// its question.
    /// </summary>
    public class Answer
    {
        public int ID { get; set; }
        public int QuestionID { get; set; }
        public string Text { get; set; }
        public int Identifier { get; set; }
        /// <summary>
        /// Choosing this answer opens a follow-up question.
        /// </summary>
        public bool HasPopup { get; set; }
        public string ImageNormal { get; set; }
        public string ImageSelected { get; set; }
    }
}
