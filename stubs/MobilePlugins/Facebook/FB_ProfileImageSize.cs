// Stand-in for Stan's Assets FB_ProfileImageSize: the profile picture size, named as the Graph API's "type" parameter.
public enum FB_ProfileImageSize
{
    large
}
