/*
 * Generic handler type that receives the previous and the new selection of type T.
 */
namespace Frontend.View
{
    public delegate void SelectionChanged<T>(T _oldSeletion, T _newSelection);
    
}
