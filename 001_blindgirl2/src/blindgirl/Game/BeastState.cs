/*
 * Names four beast states: sleeping, alert, moving and in a pit.
 */
namespace blindgirl.Game
{
    enum BeastState{ Sleeping, Alert, Moving, InPit }
}
