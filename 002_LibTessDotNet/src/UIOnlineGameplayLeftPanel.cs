/*
 * Runs the left panel of online play, with toggles for the mini-statistics window and the options
 * window and an exit button. Each button's sprite doubles as its toggle state: buttonUseSprite
 * means open. Hiding slides the panel out and closes both toggles so the next show starts with
 * them closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOnlineGameplayLeftPanel : UIBaseWindow
{
    public GameObject ministatisticsWindow;
    public Image statisticsButtonImage;
    public Image optionsButtonImage;
    public Sprite buttonNormSprite;
    public Sprite buttonUseSprite;

    public override void Hide()
    {
        // Does not call base.Hide; IsShown is cleared only in HideAfterAnimation.
        Animator.Play("PanelMoveToLeftAndHide");
        UIManager.Instance.HideWindow(WindowType.OptionsWindow);
        if (ministatisticsWindow.activeSelf)
            OnStatisticsButton_Clicked();
        // Closing goes through the click handlers so each button's sprite and its window stay in
        // step.
        if (optionsButtonImage.sprite.Equals(buttonUseSprite))
            OnOptionsButton_Clicked();
    }

    protected void ShowAfterAnimation()
    {

    }

    protected void HideAfterAnimation()
    {
        if (IsShown)
            IsShown = false;
    }

    public void OnStatisticsButton_Clicked()
    {
        ministatisticsWindow.SetActive(!ministatisticsWindow.activeSelf);
        // The sprite follows the new active state.
        statisticsButtonImage.sprite = ministatisticsWindow.activeSelf ? buttonUseSprite : buttonNormSprite;
    }

    public void OnOptionsButton_Clicked()
    {
        if (optionsButtonImage.sprite.Equals(buttonUseSprite))
            UIManager.Instance.HideWindow(WindowType.OptionsWindow);
        else
            UIManager.Instance.ShowWindow(WindowType.OptionsWindow);
        // The sprite is flipped from its old value, after the window has been shown or hidden to
        // match that old value.
        optionsButtonImage.sprite = optionsButtonImage.sprite.Equals(buttonUseSprite) ? buttonNormSprite : buttonUseSprite;
    }

    public void OnExitButton_Clicked()
    {
        // Both branches hide the panel first. It either asks for confirmation or leaves the game
        // at once, depending on UserData.ShowExitConfirm.
        if (UserData.Instance.ShowExitConfirm)
        {
            Hide();
            UIManager.Instance.ShowWindow(WindowType.ExitConfirmWindow);
        }
        else
        {
            Hide();
            OnlineGameManager.Instance.ExitGame();
        }
    }
}
