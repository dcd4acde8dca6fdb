// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public class AnimationMetaData
    {
        public string Code;
        public string Animation;
        public float AnimationSpeed = 1;
        public float EaseInSpeed = 10;
        public float EaseOutSpeed = 10;
        public float Weight = 1;
        public EnumAnimationBlendMode BlendMode;
        public Dictionary<string, float> ElementWeight = new Dictionary<string, float>();
        public Dictionary<string, EnumAnimationBlendMode> ElementBlendMode = new Dictionary<string, EnumAnimationBlendMode>();

        public AnimationMetaData Clone()
        {
            var c = (AnimationMetaData)MemberwiseClone();
            c.ElementWeight = new Dictionary<string, float>(ElementWeight);
            c.ElementBlendMode = new Dictionary<string, EnumAnimationBlendMode>(ElementBlendMode);
            return c;
        }

        /// <summary>Readies the animation for use: the code and the animation name default to each other, lower case.</summary>
        public AnimationMetaData Init()
        {
            Code = (Code ?? Animation)?.ToLowerInvariant();
            Animation ??= Code;
            return this;
        }
    }
}
