/*
 * Lists two language values, En and Es, numbered from 1.
 */
namespace welmeVo.Models.Enums
{
    public enum LangEnum
    {
        En = 1,
        Es =2
    }
}
