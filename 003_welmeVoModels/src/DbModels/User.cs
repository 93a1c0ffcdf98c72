using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    /// <summary>
    /// A study participant, known by Login.
    /// </summary>
    public class User
    {
        public int ID { get; set; }
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
