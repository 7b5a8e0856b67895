// The Ring's smak talk (Combat.m_SmakTalk): SmakTalk fires smak_start after its intro and
// after_smak_talk once show("smakTalkDone") has wrapped it up. show("smak_WORD") shows a word,
// show("smakmod_good" / "smakmod_bad") sets the enemy's mood.
EXTERNAL show(entity)

-> DONE

=== smak_start ===
~ show("smak_round1")
Masta: You call that a stance? My grandma stands better.
* [Your grandma taught me.]
    ~ show("smakmod_good")
    Tris: She did. She said you never listened.
    ~ show("smak_burn")
    Masta: ...Hmph.
* [Um... sorry?]
    ~ show("smakmod_bad")
    Tris: Um... sorry?
    ~ show("smak_weak")
    Masta: Ha! Easy.
- ~ show("smakTalkDone")
-> DONE

=== after_smak_talk ===
Masta: Enough talk. Fight! #shake
-> DONE
