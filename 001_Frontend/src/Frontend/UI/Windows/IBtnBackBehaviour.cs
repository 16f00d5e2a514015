/*
 * Single-method contract for reacting to a back-button press through OnBtnBackPressed.
 */
namespace Frontend.UI.Windows
{
    public interface IBtnBackBehaviour
    {
        void OnBtnBackPressed();
    }
}
