/*
 * An entity subtype that adds nothing beyond its base constructor.
 */
namespace blindgirl.Game
{
    class EntityMonster : Entity
    {
        public EntityMonster()
            : base()
        {
        }
    }
}
