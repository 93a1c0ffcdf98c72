/*
 * Numbers two survey kinds, Survey as 1 and Questionnairy as 2.
 */
namespace welmeVo.Models
{
    public enum SurveyTypeEnum
    {
        Survey =1,
        Questionnairy =2
    }
}
