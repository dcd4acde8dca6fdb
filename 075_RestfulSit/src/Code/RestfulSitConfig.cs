using System.Collections.Generic;

namespace RestfulSit.Code
{
    public class RestfulSitConfig
    {
        public float HungerRateModifier = -0.25f;

        //Hydrate or Die Compat
        public float HoDCompatThirstRateModifier = -0.25f;

        //Used to generate the initial default mount pool
        public bool OneTimeGenerateDefaultMountCodes = true;


        //List of codes used to determine rested mounts
        public List<string> RestfulMountCodes = new();

        #region Constructors

        public RestfulSitConfig() { }

        #endregion Constructors

        public void Initialize()
        {
            // Replaces any existing list the first time, so codes listed while the flag is still
            // true are discarded.
            if (OneTimeGenerateDefaultMountCodes)
            {
                RestfulMountCodes = new List<string>();
                // The trailing wildcard matches every code starting with this prefix.
                RestfulMountCodes.Add("boat-sailed-*");
                OneTimeGenerateDefaultMountCodes = false;
            }
        }

    }
}
