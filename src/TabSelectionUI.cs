using UnityEngine;

/// <summary>
/// Переключение между разными экрана используя Radio кнопки
/// </summary>
public class TabSelectionUI : MonoBehaviour 
{
    /// <summary>
    /// Values start at 0 and follow declaration order, and each one is matched to exactly one
    /// button in SetHighlight.
    /// </summary>
    public enum SelectScreen
    {
        CraftCards  = 0,
        ManagerCards,
        Armory,
        Squard        
    }

    /// <summary>
    /// Текущий активный экран
    /// </summary>
    private SelectScreen _currentScreen = SelectScreen.CraftCards;

    /// <summary>
    /// Кнопка перехода на экран крафта
    /// </summary>
    [Tooltip("Кнопка перехода на экран крафта")]    
    public GameButtonUI craftButton;

    /// <summary>
    /// Кнопка перехода в менеджер карт и колод
    /// </summary>
    [Tooltip("Кнопка перехода в менеджер карт и колод")]    
    public GameButtonUI managerCardsButton;

    /// <summary>
    /// Кнопка перехода в менеджер командира
    /// </summary>
    [Tooltip("Кнопка перехода в менеджер командира")]    
    public GameButtonUI armoryButton;

    /// <summary>
    /// Кнопка перехода в менеджер команды
    /// </summary>
    [Tooltip("Кнопка перехода в менеджер команды")]    
    public GameButtonUI squadButton;


    /// <summary>
    /// Установить текущий активный экран
    /// </summary>
    public void SetCurrentScreen(SelectScreen screen)
    {
        // Setting the field alone changes nothing on screen. The initial CraftCards value is shown
        // only after this method has been called once.
        _currentScreen = screen;
        SetHighlight();
    }

    /// <summary>
    /// Отобразить состояние нажатости TabUI
    /// </summary>    
    private void SetHighlight()
    {
        // Exactly one button gets true. All four button fields must be assigned, or this throws.
        craftButton.SetHighlight(_currentScreen == SelectScreen.CraftCards); 
        managerCardsButton.SetHighlight(_currentScreen == SelectScreen.ManagerCards);
        armoryButton.SetHighlight(_currentScreen == SelectScreen.Armory);
        squadButton.SetHighlight(_currentScreen == SelectScreen.Squard);
    }
}
