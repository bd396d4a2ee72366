precision highp float;

struct Range
{
    vec4 color;
    float min;
    float max;
};

// Only the first count ranges are set.
uniform Range ranges[32];
uniform int count;

in float sensor;
in vec2 uv;

out vec4 fragColor;

void main()
{
    if (distance(uv, vec2(0.5)) > 0.5)
        discard;

    // The first range that holds the sensor value gives the colour; none gives a neutral grey.
    fragColor = vec4(0.5, 0.5, 0.5, 1.0);
    for (int i = 0; i < count; i++)
    {
        if (sensor >= ranges[i].min && sensor <= ranges[i].max)
        {
            fragColor = ranges[i].color;
            break;
        }
    }
}
