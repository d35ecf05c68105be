public enum GameMode
{
    Single
}

public enum LoadGameAction
{
    StartNewGame,
    LoadLastGame
}

public enum TeamSexType
{
    Male
}

public enum TeamCountry
{
    USA,
    Canada
}

// Values 1 to 4 are the stone colours that Global.SetRandomSecondColor picks from.
public enum StoneColor
{
    None,
    Red,
    Green,
    Blue,
    Yellow
}

public enum DifficultyLevel
{
    Easy
}

public enum Language
{
    En,
    Ru,
    De,
    Fr,
    It,
    Es,
    Zh,
    Ko,
    Ja,
    Pt
}

public enum AudioSourceType
{
    Music
}
