/*
 * Holds one tomb's saved data: the save it belongs to, its id, its mesh and material indexes, and
 * the enemy and killer names, all set once by the constructor.
 */
namespace KillThemAll
{
    public class Tomb
    {
        public string fileSave;
        public int id;
        public int meshIndex;
        public int matIndex;
        public string enemyName;
        public string playerThatKilled;

        public Tomb(string fileSave, int id, int meshIndex, int matIndex, string enemyName, string playerThatKilled )
        {
            this.fileSave = fileSave;
            this.id = id;
            this.meshIndex = meshIndex;
            this.matIndex = matIndex;
            this.enemyName = enemyName;
            this.playerThatKilled = playerThatKilled;
        }
    }
}
