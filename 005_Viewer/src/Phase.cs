internal enum Phase
{
    Alpha = 2, Beta = 3, Gamma = 1
}
