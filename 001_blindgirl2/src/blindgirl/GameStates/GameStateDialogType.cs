/*
 * Lists dialog kinds, including input, storage errors and none.
 */
namespace blindgirl.GameStates
{
    enum GameStateDialogType{ Dialog, DialogOK, InputManagerError, NoStorageError, None }
}
