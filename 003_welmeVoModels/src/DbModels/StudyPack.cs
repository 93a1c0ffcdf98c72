/*
 * Names a study pack and flags whether it is hidden.
 */
using Newtonsoft.Json;

namespace welmeVo.Models.DbModels
{
    public class StudyPack
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool IsHidden { get; set; }


    }

}
