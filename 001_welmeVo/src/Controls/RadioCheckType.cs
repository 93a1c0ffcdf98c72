/*
 * Names two marker styles a check control can draw: dot or check mark.
 */
using welmeVo.Models.JsonModels.Responses;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public enum RadioCheckType
    {
        Dot, CheckMark
    }
}
