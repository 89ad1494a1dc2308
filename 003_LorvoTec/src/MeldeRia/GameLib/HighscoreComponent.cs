namespace LorvoTec
{
    public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);
}
