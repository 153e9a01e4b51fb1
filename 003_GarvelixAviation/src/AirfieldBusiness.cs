/*
 * Represents a business at a point on an airfield, with its name and contact details packed into
 * one text string. The constructor unpacks that string into separate fields through ParseText, and
 * Text packs them back through CreateText. The format is n:, w:, t: and e: tokens joined by '|'.
 * GetInformation appends the non-empty contact fields to the base information, and ShouldCull
 * hides the business entirely beyond a fixed map scale.
 */
using Garvelix.Mapping;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// An aviation related business on an airfield.
    /// </summary>
    public class AirfieldBusiness : AirfieldSpotEntity, IAirfieldDetailText
    {
        private AirfieldBusinessType type;

        private string name;
        private string website;
        private string email;
        private string telephone;

        public AirfieldBusiness(EarthPosition position, AirfieldBusinessType type, string text) : base(position, AirfieldSpotEntityType.Business)
        {
            this.type = type;
            ParseText(text);
        }

        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Above a scale of 10000 the business is always culled; at 10000 or below, the base
            // rules decide.
            if (scale > 10000)
                return true;

            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }

        protected override void GetInformation(List<System.Collections.Generic.KeyValuePair<string, string>> information, object serviceProvider)
        {
            // Base entries come first, so the contact rows follow them.
            base.GetInformation(information, serviceProvider);

            // Fields missing from the parsed text stay null, so null and empty values are skipped here.
            if (!string.IsNullOrEmpty(Website))
                information.Add(new KeyValuePair<string, string>("Website", Website));
            if (!string.IsNullOrEmpty(Email))
                information.Add(new KeyValuePair<string, string>("Email", Email));
            if (!string.IsNullOrEmpty(Telephone))
                information.Add(new KeyValuePair<string, string>("Telephone", Telephone));
        }

        public override string GetNameForDisplay()
        {
            return Name;
        }

        /// <summary>
        /// Null when the parsed text had no n: token.
        /// </summary>
        public override string Name
        {
            get
            {
                return name;
            }
        }

        public AirfieldBusinessType BusinessType
        {
            get
            {
                return type;
            }
        }

        public string Website
        {
            get
            {
                return website;
            }
        }

        public string Telephone
        {
            get
            {
                return telephone;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
        }

        private void ParseText(string text)
        {
            // Each '|'-separated token is a one-letter key, a colon and a value.
            string[] tokens = text.Split(new char[] { '|' });

            foreach (string token in tokens)
            {
                int colon = token.IndexOf(':');
                if (colon == -1)
                    continue;

                string fieldTypeSpecifier = token.Substring(0, colon);
                string value = token.Substring(colon + 1);

                switch (fieldTypeSpecifier)
                {
                    case "n":
                        name = value;
                        break;
                    case "w":
                        website = value;
                        break;
                    case "t":
                        telephone = value;
                        break;
                    case "e":
                        email = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Always emits all four tokens, and a null argument becomes an empty value: ("Aero Club",
        /// null, "123", null) gives "n:Aero Club|w:|t:123|e:". Parsing that back yields empty
        /// strings, not nulls.
        /// </summary>
        public static string CreateText(string name, string website, string telephone, string email)
        {
            string[] tokens = new string[]
            {
                "n:" + name,
                "w:" + website,
                "t:" + telephone,
                "e:" + email
            };

            return string.Join("|", tokens);
        }

        public string Text
        {
            get
            {
                // Rebuilt from the current fields on every read rather than stored.
                return CreateText(name, website, telephone, email);
            }
        }
    }
}
