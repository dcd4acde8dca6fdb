#version 330 core
in vec2 uv;
out vec4 outColor;

uniform sampler2D streakTex;
uniform float streaksIntensity;

void main()
{
    outColor = vec4(texture(streakTex, uv).rgb * streaksIntensity, 1.0);
}
