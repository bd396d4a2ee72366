layout(location = 0) in int inType;
layout(location = 1) in vec3 inPosition;
layout(location = 3) in float inLifetime;
layout(location = 4) in float inSize;
layout(location = 5) in float inLife;
layout(location = 6) in vec4 inColor;

uniform mat4 projectionView;
uniform mat4 model;

out vec4 color;

void main()
{
    // A particle fades out over its life; an empty slot is not seen.
    float alpha = inType == 0 ? 0.0 : clamp(1.0 - inLife / inLifetime, 0.0, 1.0);
    color = vec4(inColor.rgb, inColor.a * alpha);
    gl_PointSize = inSize;
    gl_Position = projectionView * model * vec4(inPosition, 1.0);
}
