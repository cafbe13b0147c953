namespace Game
{
    /// <summary>
    /// A block in a stack: each knows the stack's main block and the next one in the stack.
    /// </summary>
    public interface IStackable
    {
        bool IsMain();
        void SetMain(bool main);
        void AssignMain(IStackable mainStackable);
        void AssignNextInStack(IStackable NextStackable);
        IStackable GetMain();
        IStackable GetNextStackable();
    }
}
