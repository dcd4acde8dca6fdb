#version 330 core
in vec2 uv;
out vec4 outColor;

uniform sampler2D prevTex;
uniform sampler2D glowTex;
uniform sampler2D primaryScene;
uniform sampler2D depthTex;
uniform sampler2D seedPrevTex;
uniform sampler2D transparentTex;
uniform int passIndex;
uniform int dirIndex;
uniform float stride;
uniform float streaksLength;
uniform float streaksIntensity;
uniform float sunLight;

// passIndex -1 copies prevTex; 0 seeds from the glow of bright lights (at night);
// from 1 on, each pass spreads prevTex along one of three directions, stride texels apart.
void main()
{
    if (passIndex < 0) { outColor = texture(prevTex, uv); return; }
    if (passIndex == 0) { outColor = vec4(texture(glowTex, uv).rgb * streaksIntensity * sunLight, 1.0); return; }

    float angle = float(dirIndex) * 1.0471976;
    vec2 dir = vec2(cos(angle), sin(angle)) * stride * streaksLength / vec2(textureSize(prevTex, 0));
    vec3 sum = texture(prevTex, uv).rgb + texture(prevTex, uv + dir).rgb + texture(prevTex, uv - dir).rgb;
    outColor = vec4(sum / 3.0, 1.0);
}
