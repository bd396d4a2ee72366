precision highp float;

uniform sampler2D particleTexture;

in vec4 color;

out vec4 fragColor;

void main()
{
    // A round point that fades towards its rim.
    float rim = 1.0 - 2.0 * distance(gl_PointCoord, vec2(0.5));
    if (rim <= 0.0)
        discard;
    fragColor = texture(particleTexture, gl_PointCoord) * color * vec4(1.0, 1.0, 1.0, rim);
}
