/*
 * Declares an enum of enemy types whose only value is default_.
 */
namespace KillThemAll.Models;

public enum EnemyType
{
    default_
}
