/*
 * A named map point with a size in nautical miles and a MonsterType, which RenderMonster uses to
 * choose and scale its image. It is culled at scales above 1,000,000 or below 10,000 before the
 * base culling test runs.
 */
using System;
using System.Drawing.Drawing2D;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    class Monster : SpotEntity
    {
        string name;

        public Monster(string name, EarthPosition position, float sizeNm, MonsterType type)
            : base(position)
        {
            this.name = name;
            this.SizeNm = sizeNm;
            this.Type = type;
        }

        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSizePixels, float smallestDetailSizeNm)
        {
            // A scale of 5,000 or 2,000,000 culls the entity whatever its position.
            if (scale > 1000000 || scale < 10000)
                return true;

            return base.ShouldCull(clippingRegion, scale, smallestDetailSizePixels, smallestDetailSizeNm);
        }

        public override string Name
        {
            get { return name; }
        }

        public float SizeNm { get; private set; }

        public MonsterType Type { get; private set; }

        public bool Found { get; set; }
    }
}
