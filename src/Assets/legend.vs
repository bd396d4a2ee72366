// Shapes of the VECTOR layer, and VehicleDraw's 2D shapes, which have no sensor value.
layout(location = 0) in vec2 v_position;
layout(location = 1) in float v_sensor;

uniform mat4 projectionView;
uniform mat4 model;

out float sensor;
out vec2 uv;

void main()
{
    sensor = v_sensor;
    // The centre of legend.fs's circle, so that no part of the shape is cut away.
    uv = vec2(0.5);
    gl_Position = projectionView * model * vec4(v_position, 0.0, 1.0);
}
