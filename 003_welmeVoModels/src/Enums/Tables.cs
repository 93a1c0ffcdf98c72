/*
 * Numbers six table names from 1 to 6; zero has no name.
 */
namespace welmeVo.Models.Enums
{
    public enum Tables
    {
        Survey =1,
        StudySetupChanges =2,
        SurveyType =3,
        UserProgresses =4,
        Annoncements = 5,
        QuestUnlockDate =6
    }
}
