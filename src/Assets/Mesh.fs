precision highp float;

uniform vec4 albedo;

in vec3 normal;

out vec4 fragColor;

void main()
{
    // Lit from above and a little to one side, so that the faces of a model tell apart.
    float light = 0.6 + 0.4 * max(dot(normalize(normal), normalize(vec3(0.3, 0.5, 1.0))), 0.0);
    fragColor = vec4(albedo.rgb * light, albedo.a);
}
