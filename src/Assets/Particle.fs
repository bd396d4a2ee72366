precision highp float;

out vec4 fragColor;

// Nothing is drawn: the Particle shader runs with the rasterizer discarding.
void main()
{
    fragColor = vec4(0.0);
}
