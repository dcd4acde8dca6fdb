#version 330 core
in vec2 uv;
out vec4 outColor;

uniform sampler2D primaryScene;
uniform sampler2D depthTex;
uniform float exposureLag;
uniform float exposureMult;

// Brightens the finished frame by the eyes' exposure.
void main()
{
    vec4 color = texture(primaryScene, uv);
    outColor = vec4(color.rgb * (1.0 + exposureLag * exposureMult), color.a);
}
