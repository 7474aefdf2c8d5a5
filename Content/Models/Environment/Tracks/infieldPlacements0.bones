# Infield bone transforms in bone order: root, PAD, SHED, SKIPMARKER
translation 0 0 0
translation 0 0.011 0
translation 0.90 0.15 0.40
translation 0 0 0
