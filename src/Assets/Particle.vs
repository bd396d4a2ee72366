// Moves each particle on by deltaTime. A generator slot (type 0), or a particle whose life is
// over, gets a new particle while the emitter runs. ParticleSystem reads the outputs back by
// transform feedback, in the order of Particle's fields.
layout(location = 0) in int inType;
layout(location = 1) in vec3 inPosition;
layout(location = 2) in vec3 inVelocity;
layout(location = 3) in float inLifetime;
layout(location = 4) in float inSize;
layout(location = 5) in float inLife;
layout(location = 6) in vec4 inColor;
layout(location = 7) in float inAngularVelocity;
layout(location = 8) in float inRotation;

uniform vec3 generatedPositionMin;
uniform vec3 generatedPositionRange;
uniform float generatedLifetimeMin;
uniform float generatedLifetimeRange;
uniform vec3 generatedVelocityMin;
uniform vec3 generatedVelocityRange;
uniform float generatedAngularVelocityMin;
uniform float generatedAngularVelocityRange;
uniform float generatedSizeMin;
uniform float generatedSizeRange;
uniform bool running;
uniform float deltaTime;
uniform mat4 model;

flat out int outType;
out vec3 outPosition;
out vec3 outVelocity;
out float outLifetime;
out float outSize;
out float outLife;
out vec4 outColor;
out float outAngularVelocity;
out float outRotation;

// A value from 0 to 1, drawn from the slot and the particle that it held.
float seed;
float random()
{
    seed += 1.618;
    return fract(sin(seed) * 43758.5453);
}

vec3 random3()
{
    return vec3(random(), random(), random());
}

void main()
{
    outType = inType;
    outPosition = inPosition + inVelocity * deltaTime;
    outVelocity = inVelocity;
    outLifetime = inLifetime;
    outSize = inSize;
    outLife = inLife + deltaTime;
    outColor = inColor;
    outAngularVelocity = inAngularVelocity;
    outRotation = inRotation + inAngularVelocity * deltaTime;

    if (inType == 0 || outLife >= inLifetime)
    {
        seed = float(gl_VertexID) * 12.9898 + inLifetime * 78.233 + inSize;
        outType = running ? 1 : 0;
        outPosition = (model * vec4(generatedPositionMin + generatedPositionRange * random3(), 1.0)).xyz;
        outVelocity = generatedVelocityMin + generatedVelocityRange * random3();
        outLifetime = generatedLifetimeMin + generatedLifetimeRange * random();
        outSize = generatedSizeMin + generatedSizeRange * random();
        outLife = 0.0;
        outColor = vec4(1.0);
        outAngularVelocity = generatedAngularVelocityMin + generatedAngularVelocityRange * random();
        outRotation = 0.0;
    }

    gl_Position = vec4(0.0);
}
