layout(location = 0) in vec3 v_position;
layout(location = 1) in vec3 v_normal;

uniform mat4 projectionView;
uniform mat4 model;

out vec3 normal;

void main()
{
    normal = mat3(model) * v_normal;
    gl_Position = projectionView * model * vec4(v_position, 1.0);
}
