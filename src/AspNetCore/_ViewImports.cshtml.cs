namespace AspNetCore
{
    using LordetixTechnologies.BloggerDotCore;
}
