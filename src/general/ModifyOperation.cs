/*
 * Five operation codes numbered from 1: four Left or Right variants, then Create.
 */
namespace general
{
    public enum ModifyOperation
    {
        LeftSub = 1,
        LeftAdd,
        RightSub,
        RightAdd,
        Create
    }
}
