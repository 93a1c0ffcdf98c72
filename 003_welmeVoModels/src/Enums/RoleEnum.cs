/*
 * Lists two roles, User and Admin, numbered from 1, so 0 has no name.
 */
namespace welmeVo.Models.Enums
{
    public enum RoleEnum
    {
        User = 1,
        Admin = 2
    }
}
