/*
 * Builds the opening cutscene entirely in its constructor, with no Update override. The base class
 * plays it and reports Skip once every object has died. Four full-screen backgrounds follow a
 * splash image, and each one is passed the image before it as previousCutObject. Each background's
 * paper overlay and caption text are passed that same earlier image. The variables image and
 * oldImage swap roles at each step, holding the latest and the previous background in turn.
 */
using DinosaurVocabularySlaughter.CutSequences;
using DinosaurVocabularySlaughter.Input;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DinosaurVocabularySlaughter.CutSequences
{
    public class IntroCutSequence : CutSequence
    {
        /// <summary>
        /// The paper overlay starts low at Y 1024 with a negative Y Speed, and its alpha is capped
        /// by MaxAlpha 92 so the background shows through.
        /// </summary>
        private ImageCutObject CreatePaperObject(CutObject previousCutObject, float duration)
        {
            return new ImageCutObject("Paper", new Vector2(640, 1024), previousCutObject, 0, duration)
            {
                MaxAlpha = 92,
                Speed = new Vector2(0, -1)
            };
        }
        /// <summary>
        /// Caption lines use the Intro font, black with a light gray shade, and start at (120,
        /// 720). They have the same Speed as the paper so that text and paper move together;
        /// FadeInSpeed is 255, the full alpha range.
        /// </summary>
        private TextCutObject CreateScrollingTextObject(string[] textLines, CutObject previousCutObject, float delay, float duration)
        {
            return new TextCutObject(
                textLines,
                "Intro",
                new Vector2(120, 720),
                previousCutObject,
                delay,
                duration)
            {
                TintColor = Color.Black,
                ShadeColor = Color.LightGray,
                FadeInSpeed = 255,
                Speed = new Vector2(0, -1)
            };
        }
        public IntroCutSequence(GraphicsDeviceManager graphicsDeviceManager, GamepadInputComponent gamepadInputComponent)
            : base(graphicsDeviceManager, gamepadInputComponent)
        {
            ImageCutObject image = new ImageCutObject(
                "SplashScreen",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                null,
                0,
                5000);
            image.FadeInSpeed = 255;
            cutObjects.Add(image);
            // IntroBackground1, the first paper and the first caption all pass the splash image as
            // previousCutObject.
            ImageCutObject oldImage = new ImageCutObject(
                "IntroBackground1",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                image,
                0,
                15000);
            cutObjects.Add(oldImage);
            cutObjects.Add(CreatePaperObject(image, 12000));
            cutObjects.Add(CreateScrollingTextObject(
                new string[] 
                { 
                    "When the first ships",
                    "Crossed the sea", 
                    "The last of the dinosaurs", 
                    "Lived below the waves." 
                },
                image,
                0,
                12000
                ));
            // image is reused for the second background. From here on, each background passes the
            // previous one, and its paper and caption pass that same previous background.
            image = new ImageCutObject(
                "IntroBackground2",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                oldImage,
                0,
                10000);
            cutObjects.Add(image);
            cutObjects.Add(CreatePaperObject(oldImage, 12000));
            cutObjects.Add(CreateScrollingTextObject(
                new string[] 
                { 
                    "He awaited the disasters",
                    "That brought books to him,",
                    "For his greatest joy was",
                    "Classical literature."
                },
                oldImage,
                0,
                10000
                ));
            oldImage = new ImageCutObject(
                "IntroBackground3",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                image,
                0,
                8000);
            cutObjects.Add(oldImage);
            cutObjects.Add(CreatePaperObject(image, 10000));
            cutObjects.Add(CreateScrollingTextObject(
                new string[] 
                { 
                    "He was contented with his life...",
                },
                image,
                0,
                8000
                ));
            // Shares the previous background with the line above but has delay 4000, so the two
            // lines start four seconds apart within the same step.
            cutObjects.Add(CreateScrollingTextObject(
                new string[] 
                { 
                    "...until the day he got",
                    "An internet connection."
                },
                image,
                4000,
                6000
                ));
            image = new ImageCutObject(
                "IntroBackground4",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                oldImage,
                0,
                12000);
            cutObjects.Add(image);
            cutObjects.Add(CreatePaperObject(oldImage, 10000));
            // The three memes share oldImage, with delays 0, 4000 and 8000 and a duration of 4000
            // each, so they run back to back over 12000, the fourth background's duration.
            cutObjects.Add(new ImageCutObject(
                "Meme1",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                oldImage,
                0,
                4000));
            cutObjects.Add(new ImageCutObject(
                "Meme2",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                oldImage,
                4000,
                4000));
            cutObjects.Add(new ImageCutObject(
                "Meme3",
                new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                oldImage,
                8000,
                4000));
            cutObjects.Add(CreateScrollingTextObject(
                new string[] 
                { 
                    "\"I cannot stand it!\"", 
                },
                oldImage,
                0,
                8000
                ));
            cutObjects.Add(CreateScrollingTextObject(
                new string[] 
                { 
                    "\"How can the race",
                    "That bestowed me such gifts",
                    "Have thus degenerated?\""
                },
                oldImage,
                4000,
                8000
                ));
            // The closing text is tied to the last background and sits near the top at Y 150. It
            // is built without the helper, so it gets no Speed and no black tint; its gray tint
            // and white shade both start at alpha 0.
            TextCutObject endTextCutObject = new TextCutObject(
                new string[] 
                { 
                    "And so, the dinosaur vowed",
                    "To punish humanity",
                    "For their crimes", 
                    "Against language..."
                },
                "Intro",
                new Vector2(120, 150),
                image,
                0,
                6000);
            endTextCutObject.TintColor = new Color(128, 128, 128, 0);
            endTextCutObject.ShadeColor = new Color(255, 255, 255, 0);
            cutObjects.Add(endTextCutObject);
        }
    }
}
