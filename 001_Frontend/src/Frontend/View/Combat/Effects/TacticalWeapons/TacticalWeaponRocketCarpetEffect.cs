/*
 * Spreads a carpet of impacts over a rectangular grid area. Play places one impact at each tile
 * centre plus one at each interior tile corner, each jittered and randomly delayed. It hands every
 * ImpactEffect to the view and then disposes itself, since it only schedules them.
 */
using SyraLin.Draw;
using SyraLin.Math;
using Frontend.Data;
using Frontend.ExtensionMethods;
using Frontend.View.Combat.Effects.Impacts;

namespace Frontend.View.Combat.Effects.TacticalWeapons
{
    /// <summary>
    /// Visual class for the rocket-carpet orbital weapon
    /// </summary>
    public class TacticalWeaponRocketCarpetEffect : ViewEffect<CombatView>
    {
        public TacticalWeaponRocketCarpetEffect(CombatView _view) : base(_view)
            { }

        public void Play(Vector3 _impactSize, BoundingRect _area, string _sProjectileEffect)
        {
            _impactSize.Y = 0f;

            // Tiles per axis: area size in cells times grid resolution, divided by impact size and
            // truncated; 4 cells at resolution 2 with impact size 3 gives 8 / 3, so 2.
            int impactCntX = (int)((_area.Width * this.View.GridResolution.X) / _impactSize.X);
            int impactCntY = (int)((_area.Height * this.View.GridResolution.Z) / _impactSize.Z);

            Vector3 vPosStart = _area.TopLeft.ToVector3X0Y() * this.View.GridResolution;

            // start
            for (int x = 0; x < impactCntX; x++)
            {
                for (int z = 0; z < impactCntY; z++)
                {
                    float fRndNumber = (float)this.View.RND.NextDouble();
                    // Values below 0.4 start at once, a 40% share; the rest wait fRndNumber * 0.3,
                    // between 0.12 and 0.3.
                    float fWaitTime = fRndNumber < 0.4 ? 0f : fRndNumber * 0.3f;

                    // Jitter of up to a quarter of the impact width on both X and Z; the width is
                    // used for Z too.
                    Vector3 vRnd = new Vector3((float)this.View.RND.NextDouble() * 2 - 1, 0, (float)this.View.RND.NextDouble() * 2 - 1) * (_impactSize.X / 4.0f);

                    // Tile centres step along +X and -Z from the top-left corner.
                    Vector3 vPosOnGround = vPosStart + (new Vector3(x + 0.5f, 0, -z - 0.5f) * _impactSize) + vRnd;
                    Node nImpactSource = new Node(this.View.Scene, null, true);
                    nImpactSource.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(vPosOnGround)));

                    Node nImpactTarget = new Node(this.View.Scene, null, true);
                    // The second node sits 10 grid units of height above the ground point.
                    nImpactTarget.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(vPosOnGround + new Vector3(0, 10, 0) * this.View.GridResolution)));

                    this.View.AddViewEffect(new ImpactEffect(this.View, this.View.ProjectileSortOrderPool, _sProjectileEffect, nImpactTarget, nImpactSource), fWaitTime);
                }
            }

            // Second pass over the (impactCntX - 1) by (impactCntY - 1) inner corners with half
            // the jitter; a 3 by 2 carpet gives 6 centre impacts plus 2 corner ones.
            for (int x = 0; x < impactCntX - 1; x++)
            {
                for (int z = 0; z < impactCntY - 1; z++)
                {
                    float fRndNumber = (float)this.View.RND.NextDouble();
                    float fWaitTime = fRndNumber < 0.4 ? 0f : fRndNumber * 0.3f;

                    Vector3 vRnd = new Vector3((float)this.View.RND.NextDouble() * 2 - 1, 0, (float)this.View.RND.NextDouble() * 2 - 1) * (_impactSize.X / 8.0f);

                    Vector3 vPosOnGround = vPosStart + (new Vector3(x + 1, 0, -z - 1) * _impactSize) + vRnd;
                    Node nImpactSource = new Node(this.View.Scene, null, true);
                    nImpactSource.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(vPosOnGround)));

                    Node nImpactTarget = new Node(this.View.Scene, null, true);
                    nImpactTarget.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(vPosOnGround + new Vector3(0, 10, 0) * this.View.GridResolution)));

                    this.View.AddViewEffect(new ImpactEffect(this.View, this.View.ProjectileSortOrderPool, _sProjectileEffect, nImpactTarget, nImpactSource), fWaitTime);
                }
            }

            Dispose();
        }
    }
}
