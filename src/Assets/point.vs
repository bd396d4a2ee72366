// Points of the COLOR layer: quads whose uv legend.fs cuts the inscribed circle out of.
layout(location = 0) in vec2 v_position;
layout(location = 1) in vec2 v_uv;
layout(location = 2) in float v_sensor;

uniform mat4 projectionView;
uniform mat4 model;

out float sensor;
out vec2 uv;

void main()
{
    sensor = v_sensor;
    uv = v_uv;
    gl_Position = projectionView * model * vec4(v_position, 0.0, 1.0);
}
