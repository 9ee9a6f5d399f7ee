/*
 * Builds a team's Fighter array and keeps team-level counters. The TeamConfig constructor takes
 * each fighter's user, size, knockability, class and health from its FighterConfig. It creates the
 * fighters at a default Point3D and, when a fight is given, moves them all to one side. The stage
 * constructor reads size and knockability from the class's static model and keeps each entry's
 * start position. Both set Victories to 0, Alive to true and totalHealthPoints to 0.
 */
namespace Pellabex.Quaneno.Enjin
{
    /// <summary>
    /// Class that holds the fighters of a team.
    /// </summary>
    public class Team
    {
        public int teamId;
        public int teamIndex;

        public Fighter[] Fighters;
        public int Victories;
        public bool Alive;
        
        public int totalHealthPoints;


        public Team(TeamConfig teamConfig, Fight fight)
        {
            teamId = teamConfig.teamId;
            teamIndex = teamConfig.teamIndex;

            Fighters = new Fighter[teamConfig.fighters.Length];
            for (int i = 0; i < teamConfig.fighters.Length; i++)
            {
                FighterConfig fighterConfig = teamConfig.fighters[i];
                Fighters[i] = new Fighter(fighterConfig.user, new Point3D(), fighterConfig.size, fighterConfig.knockable, fighterConfig.Class, this, fight, fighterConfig.health);
            }
            Victories = 0;
            Alive = true;
            totalHealthPoints = 0;

            if (fight != null)
            {
                // Even indexes go to negative x and odd ones to positive x, a quarter of the fight
                // width out: with width 800, index 0 goes to -200 and index 1 to 200.
                PositionFighters(teamIndex % 2 == 0 ? -fight.Width / 4 : fight.Width / 4);
            }            
        }
        
        public Team(int id, int index, ScrollerNodeStage stage, Fight fight)
        {
            teamId = id;
            teamIndex = index;

            this.Fighters = new Fighter[stage.fighterUsers.Length];

            for (int i = 0; i < stage.fighterUsers.Length; i++)
            {
                User fighterUser = stage.fighterUsers[i].user;                

                SMFighterClass staticModelFighterClass = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterUser.Fighter.ClassId);
                
                Point3D size = new Point3D(staticModelFighterClass.Size[0],
                                           staticModelFighterClass.Size[1],
                                           staticModelFighterClass.Size[2]);

                Fighters[i] = new Fighter(
                    fighterUser,
                    stage.fighterUsers[i].startPosition,
                    size,
                    staticModelFighterClass.Knockable,
                    fighterUser.Fighter.ClassId,
                    this,
                    fight,
                    stage.fighterUsers[i].health);
            }

            Victories = 0;
            Alive = true;
            totalHealthPoints = 0;
        }

        /// <summary>
        /// Puts every fighter at the same x with y and z zero, then turns each to its standard
        /// facing.
        /// </summary>
        public void PositionFighters(float xPosition)
        {
            for (int i = 0; i < Fighters.Length; i++)
            {
                Fighters[i].TranslateTo(new Point3D(xPosition, 0, 0));
                Fighters[i].LookAtStandardDirection();
            }
        }
    }
}
